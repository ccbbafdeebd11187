/*
 * Toggles a foldout: OnClick flips isCollapsed, and HandleCollapsed turns the arrow 90 degrees
 * when collapsed and shows the panels only when expanded.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollapsePanel : MonoBehaviour
{

    public Image arrow;
    [SerializeField] private bool isCollapsed = true;
    public GameObject[] panels;

    void Start()
    {
        HandleCollapsed();
    }

    public void OnClick()
    {
        isCollapsed = !isCollapsed;
        HandleCollapsed();
    }

    private void HandleCollapsed()
    {
        int rotationZ = isCollapsed ? 90 : 0;
        arrow.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotationZ));

        foreach (var panel in panels)
        {
            // Panels without children stay hidden even when the foldout is expanded.
            panel.SetActive(!isCollapsed && panel.transform.childCount > 0);
        }
    }
}
