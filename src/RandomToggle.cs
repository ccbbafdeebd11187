/*
 * The static random flag is shared by all instances and persists while they are disabled. OnClick
 * flips it, and OnEnable refreshes the sprite to match.
 */
using UnityEngine.UI;
using UnityEngine;

public class RandomToggle : MonoBehaviour {

    

    public Image buttonImage;
    public Sprite offSprite;
    public Sprite onSprite;
    public static bool random = false;

	private void OnEnable()
	{
        buttonImage.sprite = random ? onSprite : offSprite;
	}

	public void OnClick()
    {
        random = !random;
        buttonImage.sprite = random ? onSprite : offSprite;
    }

}
