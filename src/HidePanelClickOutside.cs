/*
 * Each frame, hides the parent object while the left mouse button is held outside this panel's
 * rectangle.
 */
using UnityEngine;

public class HidePanelClickOutside : MonoBehaviour {
    private GameObject parent;
	// Use this for initialization
	void Start () {
        parent = gameObject.transform.parent.gameObject;
	}
	
	// Update is called once per frame
	void Update ()
    {
        HideIfClickedOutside(gameObject);
	}

    private void HideIfClickedOutside(GameObject panel)
    {
        // The test uses a held button, not only a fresh press, and Camera.main for the
        // screen-to-rectangle check.
        if (Input.GetMouseButton(0) && panel.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(panel.GetComponent<RectTransform>(), Input.mousePosition, Camera.main))
        {
            parent.SetActive(false);
        }
    }
}
