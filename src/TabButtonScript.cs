/*
 * Recolours the Text component on a given object to mark a tab as active (white) or inactive
 * (grey).
 */
using UnityEngine;
using UnityEngine.UI;

public class TabButtonScript : MonoBehaviour {

    public Color notActiveColor = new Color32(176, 176, 176, 255);
    public Color activeColor = new Color32(255, 255, 255, 255);

    public void ChangeToActive(GameObject g)
    {
        // If g has no Text component this throws a NullReferenceException.
        g.GetComponent<Text>().color = activeColor;
    }

    public void ChangeToNOTActive(GameObject g)
    {
        g.GetComponent<Text>().color = notActiveColor;
    }
}
