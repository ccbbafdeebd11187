/*
 * Plays random tracks from Resources/Music, named music0 up to one less than pocetPesniciek, and
 * fades between them for the life of the app. Start loads the first clip synchronously. SwitchClip
 * starts the fade and preloads the following clip asynchronously. Update triggers the next switch
 * once playback reaches swapTime, and isSwitching blocks a second switch until FadeSwitch
 * finishes.
 */
using System.Collections;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public static MusicPlayer singleton;

    [Tooltip("Pocet pesniciek v Resources/Music")]
    public int pocetPesniciek;
    
    public AudioSource audioSource;
    private int actualIndex;
    private float swapTime;
    private bool isSwitching;
    private AudioClip nextClip;
    public float fadeDuration = 2f;
    
    void Start()
    {
        if (singleton != null)
        {
            Destroy(gameObject);
        }
        else
        {
            singleton = this;
        }
        
        DontDestroyOnLoad(gameObject);
        if (audioSource == null)
        {
            Debug.LogError("AudioSource nie je nastavene, beriem AudioSource z gameobjectu "+ gameObject.name);
            audioSource = GetComponent<AudioSource>();
        }

        audioSource.mute = PlayerPrefs.GetInt(PlayerPrefsConstants.MUSIC_MUTED) == 0 ? false : true;
        
        // The integer Random.Range excludes its upper bound, so with 5 songs the index runs from 0
        // to 4.
        actualIndex = Random.Range(0,pocetPesniciek);
        nextClip = (AudioClip) Resources.Load("Music/music" + actualIndex);
        
        isSwitching = true;
        SwitchClip();
        
    }

    private void Update()
    {
        if (audioSource.time >= swapTime && !isSwitching)
        {
            isSwitching = true;
            SwitchClip();
        }
    }

    void SwitchClip()
    {
        // Got to end, play new clip, and fade if the previous existed
        if (nextClip != null)
        {
                StartCoroutine("FadeSwitch");
        }

        // Next index
        var index = actualIndex;
        // Rerolls until the index differs from the current one, so with two or more songs the same
        // track never plays twice in a row. With one song or none the loop is skipped.
        while (pocetPesniciek > 1 && index == actualIndex)
        {
            index = Random.Range(0, pocetPesniciek);
        }

        actualIndex = index;

        // Load after swap
        LoadClipAsync();

    }

    IEnumerator FadeSwitch()
    {
        // Fade down, then swap clips, then fade up
        float time = fadeDuration / 2f;
        float totalTime = 0f;

        while (totalTime < time)
        {
            totalTime += Time.deltaTime;
            // With fadeDuration 2 each half lasts 1 s, so after 0.25 s of fading down the volume
            // is 0.75.
            audioSource.volume = (time - totalTime) / time;
            yield return null;
        }

        if (audioSource.clip != null)
        {
            // If changing unload in the background previous clip
            audioSource.clip.UnloadAudioData();
        }

        // Swap audio
        audioSource.clip = nextClip;
        audioSource.Play();

        totalTime = 0f;
        // The next switch is due half a fade before the clip ends, so the fade-down finishes as
        // the track runs out. For a 180 s clip with fadeDuration 2, swapTime is 179.
        swapTime = nextClip.length - time;

        while (totalTime < time)
        {
            totalTime += Time.deltaTime;
            audioSource.volume = totalTime / time;
            yield return null;
        }

        audioSource.volume = 1;
        isSwitching = false;
    }

    void LoadClipAsync()
    {
        StartCoroutine("LoadResource");
    }
    IEnumerator LoadResource()
    {
        // actualIndex already points at the next track here, so this loads the clip meant for the
        // following switch.
        ResourceRequest request = Resources.LoadAsync("Music/music" + actualIndex);

        yield return request;

        // Else is returned asset when ended
        nextClip = (AudioClip) request.asset;

    }
    
}
