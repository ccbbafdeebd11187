/*
 * Keeps a ScrollRect's vertical scroll at position whenever this RectTransform's size changes,
 * both in play mode and, through ExecuteInEditMode, in the editor.
 */
using UnityEngine.UI;
using UnityEngine;

[ExecuteInEditMode] //Udrzuje scrollbar na nastavenej strane vzdy, aj v editore
public class AutoScroll : MonoBehaviour
{
    public ScrollRect scroll;

	[Range(0f,1f)]
	public float position; //Aka uroven scrollbaru je defaultne nastavena

    void Start ()
    {
        if (scroll == null) //ak nie je nastaveny scroll rect
        {
            Debug.LogError(GetType() + " | Scroll rect is not set");
        }
    }

	public void OnRectTransformDimensionsChange()
	{
		if (scroll == null) //ak nie je nastaveny scroll
        {
            return;
        }

		// A normalized value of 0 is the bottom and 1 is the top, so every resize brings the view
		// back to the chosen place.
		scroll.verticalNormalizedPosition = position;
	}
}
