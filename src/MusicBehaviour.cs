/*
 * Keeps one music player alive across scene loads. Awake compares the new object with the static
 * instance: in the same scene the newcomer hands the existing AudioSource to any
 * WaterfallMusicHandler or EasterEggMusic, reapplies the saved volume and destroys itself; in
 * another scene the old player is destroyed and InitMusic takes over. Start restores the saved
 * volume and slider, and Update stops playback once the active scene no longer matches the one
 * recorded at start-up.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MusicBehaviour : MonoBehaviour
{
    static MusicBehaviour instance = null;
    string sceneName;
    protected AudioSource musicSource;
    public float sliderValue;
    public float volumeRatio = 1;
    /// <summary>
    /// Shared by every instance; InitMusic plays only while it is false, and leaving the recorded
    /// scene resets it.
    /// </summary>
    static bool AudioBegin = false;

    public Slider volumeSlider;

    public void setVolumeRatio(float volume)
    {
        // Clamped, e.g. 1.3 becomes 1, then applied to the source and saved under "MusicVolume"
        // for the next Start.
        volumeRatio = Mathf.Clamp(volume, 0, 1);
        musicSource.volume = volumeRatio;
        PlayerPrefs.SetFloat("MusicVolume", volumeRatio);
    }

    // Start is called before the first frame update
    void Start()
    {
        volumeRatio = PlayerPrefs.GetFloat("MusicVolume", 1);
        volumeSlider.value = volumeRatio;
        musicSource.volume = volumeRatio;
    }

    void Awake()
    {
        Debug.Log("Awake music behaviour");
        if (instance != null)
        {
            if (instance.sceneName == SceneManager.GetActiveScene().name)
            {

                WaterfallMusicHandler wmh = GameObject.FindObjectOfType<WaterfallMusicHandler>();
                if (wmh != null)
                {
                    wmh.normalMusic = instance.GetComponent<AudioSource>();
                    wmh.musicController = instance;
                    wmh.onNormalSourceUpdate();
                }

                EasterEggMusic eem = GameObject.FindObjectOfType<EasterEggMusic>();
                if (eem != null)
                {
                    eem.normalSource = instance.GetComponent<AudioSource>();
                    eem.musicController = instance;
                    eem.onNormalSourceUpdate();
                }
                // The surviving player's Start has already run, so the saved volume is applied to
                // it here.
                instance.setVolumeRatio(PlayerPrefs.GetFloat("MusicVolume", 1));
                Destroy(gameObject);
            }
            else
            {
                // The old player goes with its GameObject, kept alive under DontDestroyOnLoad, and
                // this scene's music starts.
                Destroy(instance.gameObject);
                AudioBegin = false;
                InitMusic();
            }
        }
        else
        {
            InitMusic();
        }
    }

    // Initialize the music
    protected virtual void InitMusic()
    {
        instance = this;
        musicSource = GetComponent<AudioSource>();
        // Start, which runs after Awake, replaces this with the saved volume.
        musicSource.volume = sliderValue;
        DontDestroyOnLoad(gameObject);

        if (sceneName == null)
        {
            sceneName = SceneManager.GetActiveScene().name;
        }


        if (!AudioBegin)
        {
            if (sceneName == SceneManager.GetActiveScene().name)
            {
                
                musicSource.Play();
                AudioBegin = true;
            }
        }
        

        // Points the scene's music effects at this source so they fade and sync against it.
        WaterfallMusicHandler wmh = GameObject.FindObjectOfType<WaterfallMusicHandler>();
        if (wmh != null)
        {
            wmh.normalMusic = GetComponent<AudioSource>();
        }

        EasterEggMusic eem = GameObject.FindObjectOfType<EasterEggMusic>();
        if (eem != null)
        {
            eem.normalSource = GetComponent<AudioSource>();

            eem.onNormalSourceUpdate();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
        // Guards the comparison until InitMusic has recorded a scene name.
        if (!string.IsNullOrEmpty(sceneName))
        {
            if (SceneManager.GetActiveScene().name != sceneName)
            {
                musicSource.Stop();
                AudioBegin = false;
            }
        }
    }
}
