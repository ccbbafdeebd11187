/*
 * Each frame, sets this RectTransform's height to fit its children: their summed heights, plus the
 * vertical layout group's spacing and top and bottom padding when a group is present.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoSizeContent : MonoBehaviour
{


    private float spacing;

    private float padding;

    RectTransform trans;

    VerticalLayoutGroup layout;

    void Start()
    {
        trans = GetComponent<RectTransform>();
        layout = GetComponent<VerticalLayoutGroup>();

        if (layout != null)
        {
            spacing += layout.spacing;
            padding += layout.padding.top + layout.padding.bottom;
        }
    }

    void Update()
    {
        AutoSize();
    }
    void AutoSize()
    {
        float newSize = 0;
        foreach (RectTransform child in trans)
        {
            newSize += child.rect.height + this.spacing;

        }

        // Spacing was added after every child, so one is removed to count only gaps: three
        // children 20 high with spacing 5 give 75-5.
        if (trans.childCount > 0)
            newSize -= spacing;

        newSize += padding;
        trans.sizeDelta = new Vector2(trans.sizeDelta.x, newSize);
    }
}
