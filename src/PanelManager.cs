/*
 * Runs the in-game menu and HUD. Escape toggles between them with a cross-fade of two
 * CanvasGroups. The menu fades are started by name so each one can stop the other. SlideInPanel
 * and SlideOutPanel swap sub-panels in and out with animator triggers. SwitchPanel keeps a single
 * currentPanel active. When a fade finishes, it turns the click colliders on or off, and when
 * controls index 1 is selected it shows or hides the controls and restarts or clears their line
 * rendering.
 */
using System.Collections;
using UnityEngine;

public class PanelManager : MonoBehaviour
{
    public CanvasGroup menuPanel;
    public CanvasGroup hudPanel;
    
    public GameObject mainPanel;
    public GameObject optionsPanel;
    public GameObject Panel;

    public float fadeSpeed = 3f;
    private GameObject currentPanel;

    void Start()
    {
        // With no current panel, the first SwitchPanel has nothing to deactivate.
        currentPanel = null;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (menuPanel.gameObject.activeSelf)
            {
                // Closing through Escape resets to the main panel first, so the next opening
                // starts there.
                SwitchToMainPanel();
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        }
        
    }

    public void SlideInPanel(GameObject panel)
    {
        mainPanel.SetActive(false);
        panel.SetActive(true);
        Animator animator = panel.GetComponent<Animator>();
        animator.SetTrigger("In");
    }

    public void SlideOutPanel(GameObject panel)
    {
        Animator animator = panel.GetComponent<Animator>();
        animator.SetTrigger("Out");
        StartCoroutine(WaitOutEnd(animator, panel));
    }

    IEnumerator WaitOutEnd(Animator animator, GameObject panel)
    {
        // Waits one frame after the Out trigger so the animator has time to enter AnimOut; checked
        // at once, the state test could still fail and hide the panel before it slides.
        yield return null;
        while (animator.GetCurrentAnimatorStateInfo(0).IsName("AnimOut"))
        {
            yield return null;
        }
        mainPanel.SetActive(true);
        panel.SetActive(false);
    }

    public void SwitchPanel(GameObject newPanel)
    {
        if (currentPanel != null)
        {
            currentPanel.SetActive(false);
        }
        currentPanel = newPanel;
        currentPanel.SetActive(true);
    }

    public void SwitchToMainPanel()
    {
        if (currentPanel != null)
        {
            currentPanel.SetActive(false);
        }
        currentPanel = mainPanel;
        currentPanel.SetActive(true);
    }

    public void HideMenu()
    {
        // Starting by name lets StopCoroutine cancel an opposite fade still running, which would
        // otherwise keep pulling the alphas the other way.
        StopCoroutine("MenuFadeIn");
        StartCoroutine("MenuFadeOut");
    }

    IEnumerator MenuFadeOut()
    {
        hudPanel.gameObject.SetActive(true);
        while (menuPanel.alpha > 0f)
        {
            // Alpha changes by fadeSpeed per second, so with fadeSpeed 3 a full fade takes about a
            // third of a second.
            menuPanel.alpha -= Time.deltaTime * fadeSpeed;
            hudPanel.alpha += Time.deltaTime * fadeSpeed;
            yield return null;
        }
        // Snaps both groups to their exact end values, since the last step can overshoot.
        hudPanel.alpha = 1f;
        menuPanel.alpha = 0f;
        menuPanel.gameObject.SetActive(false);
        ButtonManagerScript.SetClickColliderEnabled(true);
        // Only with controls index 1 are the on-screen controls shown again and the local player's
        // line rendering restarted.
        if (ControlsController.actualControlsIndex == 1)
        {
            GUIReferences.controls.SetActive(true);
            PlayerReferences.localPlayer.GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().StartRender();
        }
    }

    public void ShowMenu()
    {
        StopCoroutine("MenuFadeOut");
        StartCoroutine("MenuFadeIn");
    }

    IEnumerator MenuFadeIn()
    {
        menuPanel.gameObject.SetActive(true);
        while (menuPanel.alpha < 1f)
        {
            menuPanel.alpha += Time.deltaTime * fadeSpeed;
            hudPanel.alpha -= Time.deltaTime * fadeSpeed;
            yield return null;
        }
        hudPanel.alpha = 0f;
        menuPanel.alpha = 1f;
        hudPanel.gameObject.SetActive(false);
        ButtonManagerScript.SetClickColliderEnabled(false);
        if (ControlsController.actualControlsIndex == 1)
        {
            GUIReferences.controls.SetActive(false);
            PlayerReferences.localPlayer.GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().ClearLineRenderer(true);
        }
    }

    public void ShowWindowFade(CanvasGroup window)
    {
        // Window fades are started by reference, so unlike the menu fades they cannot be stopped
        // by name.
        StartCoroutine(WindowFadeIn(window));
    }

    public void HideWindowFade(CanvasGroup window)
    {
        StartCoroutine(WindowFadeOut(window));
    }

    IEnumerator WindowFadeIn(CanvasGroup window)
    {
        window.gameObject.SetActive(true);
        while (window.alpha < 1f)
        {
            window.alpha += Time.deltaTime * fadeSpeed;
            yield return null;
        }
    }

    IEnumerator WindowFadeOut(CanvasGroup window)
    {
        while (window.alpha > 0f)
        {
            window.alpha -= Time.deltaTime * fadeSpeed;
            yield return null;
        }
        window.gameObject.SetActive(false);
    }
}
