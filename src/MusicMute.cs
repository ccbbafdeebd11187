/*
 * Keeps a mute toggle button in step with the stored MUSIC_MUTED preference and the static muted
 * flag, and applies each toggle to the AudioSource of MusicPlayer.singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicMute : MonoBehaviour
{
    public Image buttonImage;
    public Sprite mutedSprite;
    public Sprite unMutedSprite;
    public static bool muted;
    
    private void OnEnable()
    {
        if (!PlayerPrefs.HasKey(PlayerPrefsConstants.MUSIC_MUTED))
        {
            // On first run the preference is written as 0, and the static flag keeps its current
            // value, which is false unless something set it earlier.
            PlayerPrefs.SetInt(PlayerPrefsConstants.MUSIC_MUTED,0);
        }
        else
        {
            muted = PlayerPrefs.GetInt(PlayerPrefsConstants.MUSIC_MUTED) == 0 ? false : true;
        }
        buttonImage.sprite = muted == false ? unMutedSprite : mutedSprite;
    }

    public void MuteMusicClick()
    {
        muted = !muted;
        PlayerPrefs.SetInt(PlayerPrefsConstants.MUSIC_MUTED, muted == false ? 0 : 1);
        buttonImage.sprite = muted == false ? unMutedSprite : mutedSprite;
        MusicPlayer.singleton.audioSource.mute = muted;
    }



}
