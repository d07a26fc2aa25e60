using UnityEngine;

/// <summary>
/// Crossfades the normal track into a second source by the player's distance from this object.
/// </summary>
public class EasterEggMusic : MonoBehaviour
{
    public float maxMusicDistance = 60;
    public float minMusicDistance = 15;
    public AudioSource normalSource;
    public AudioSource easterSource;
    public MusicBehaviour musicController;
    public Player player;
    int updateCount = 0;

    // Start is called before the first frame update
    void Start()
    {
        onNormalSourceUpdate();
        easterSource.volume = 0;
        easterSource.Play();
    }

    public void onNormalSourceUpdate()
    {
        if (normalSource != null)
        {
            // Aligns playback positions so the crossfade between the two sources stays in sync.
            easterSource.time = normalSource.time;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (updateCount == 0)
        {
            Debug.Log("first update easter egg: volume ratio is at : " + musicController.volumeRatio);
        }
        updateCount++;
        Vector2 bottomLeftPosition = transform.position;
        Vector2 playerPosition = player.transform.position;

        // compute normal music intensity depending by the distance between the player and the bottom left corner of the scene
        float normalMusicVolume = Mathf.Clamp((Vector2.Distance(bottomLeftPosition, playerPosition) - minMusicDistance) / (maxMusicDistance - minMusicDistance), 0, musicController.volumeRatio);
        normalSource.volume = normalMusicVolume;
        // The two volumes always sum to the global volume ratio.
        easterSource.volume = musicController.volumeRatio - normalMusicVolume;
    }
}
