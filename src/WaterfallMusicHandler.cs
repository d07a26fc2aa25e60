/*
 * Crossfades between the normal track and a drowned version kept at the same playback time, moving
 * toward the drowned one while the player's physic state has the MagicWater flag and back
 * otherwise.
 */
using UnityEngine;

public class WaterfallMusicHandler : MonoBehaviour
{
    public AudioSource normalMusic;
    public AudioSource drownedMusic;
    // to access the volume ratio
    public MusicBehaviour musicController;
    public Player player;



    // Start is called before the first frame update
    void Start()
    {
        normalMusic.volume = musicController.volumeRatio;
        drownedMusic.volume = 0f;
        // Aligns the two tracks before playing so a crossfade swaps versions without a jump;
        // onNormalSourceUpdate realigns them when the normal source is replaced.
        drownedMusic.time = normalMusic.time;
        drownedMusic.Play();
    }
    public void onNormalSourceUpdate()
    {
        drownedMusic.time = normalMusic.time;
    }


    // Update is called once per frame
    void Update()
    {
        if ((player.getPhysicState() & PhysicsBehaviour.States.MagicWater) == PhysicsBehaviour.States.MagicWater)
        {
            if (normalMusic.volume > 0)
            {
                // Each frame moves 10% of volumeRatio: at 0.8 the step is 0.08, so a full swap
                // takes ten frames.
                normalMusic.volume -= 0.1f * musicController.volumeRatio;
            }
            if (drownedMusic.volume < musicController.volumeRatio)
            {
                drownedMusic.volume += 0.1f * musicController.volumeRatio;
            }
        }
        else
        {
            if (normalMusic.volume < musicController.volumeRatio)
            {
                normalMusic.volume += 0.1f * musicController.volumeRatio;
            }
            if (drownedMusic.volume > 0)
            {
                drownedMusic.volume -= 0.1f * musicController.volumeRatio;
            }

        }

    }
}
