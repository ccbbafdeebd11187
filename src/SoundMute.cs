/*
 * Keeps a static mute flag in step with a PlayerPrefs integer (0 unmuted, 1 muted) and shows the
 * matching sprite on a button image whenever it is enabled or clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundMute : MonoBehaviour  {
	
	public static bool muted;
	
	public Image buttonImage;
	
	public Sprite mutedSprite;
	
	public Sprite unMutedSprite;
	
	private void OnEnable() {
		
		if (!PlayerPrefs.HasKey(PlayerPrefsConstants.SOUNDS_MUTED)) {
			PlayerPrefs.SetInt(PlayerPrefsConstants.SOUNDS_MUTED, 0);
		} else {
			// Any nonzero stored value reads as muted.
			muted = PlayerPrefs.GetInt(PlayerPrefsConstants.SOUNDS_MUTED) == 0 ? false : true;
		}
		
		Debug.LogWarning("MUTED " + muted);
		
		buttonImage.sprite = !muted ? unMutedSprite : mutedSprite;
				
	}
	
	public void MuteSoundClick() {
		
		muted = !muted;
		
		// Writes 1 when muted so the next OnEnable restores the same state.
		PlayerPrefs.SetInt(PlayerPrefsConstants.SOUNDS_MUTED, !muted ? 0 : 1);
		
		buttonImage.sprite = !muted ? unMutedSprite : mutedSprite;
		
	}
	
}
