/*
 * Toggle handlers that set a static queue type read elsewhere and update the label. Only selected
 * == true changes anything, so deselect events are ignored. Start resets the type to OneHole
 * without updating the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class QueueTypeToggles : MonoBehaviour
{

    public static QueueType type { get; private set; }

	public Text gameTypeText;
    // Use this for initialization
    void Start()
    {
        type = QueueType.OneHole;
    }

    public void On1HoleClick(bool selected)
    {
        if (selected)
        {
            type = QueueType.OneHole;
			gameTypeText.text = "1  Hole";
		}

    }
    public void On9HoleClick(bool selected)
    {
        if (selected)
        {
            type = QueueType.NineHoles;
			gameTypeText.text = "9  Holes";
		}
    }
    public void On18HoleClick(bool selected)
    {
        if (selected)
        {
            type = QueueType.EighteenHoles;
			gameTypeText.text = "18  Holes";
		}
    }


}
