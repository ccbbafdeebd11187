/*
 * Runs the menu UI as one persistent object: it switches full-screen panels with slide animations,
 * keeps a stack of popup windows, and maps the Escape key to the visible close, back or quit
 * button. currentActivePanel records the panel on show, and topWindow with the windows stack
 * records open popups, so ShowWindow and HideWindow calls must pair up. Slide-outs wait for the
 * panel's Animator to leave its out state before deactivating the panel, then run a callback or
 * fall back to MainPanel.
 */
using System.Collections;
using System.Collections.Generic;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class MenuPanelManager : MonoBehaviour
{
    public static MenuPanelManager singleton;

    public DialogBoxUi dialogBox;
    public LoadingUi loading;

    public GameObject MenuParent;
    [Header("Panels")]
    public GameObject MainPanel;
    public GameObject PlayPanel;
    public GameObject ShopPanel;
    public GameObject StatisticsPanel;
    public GameObject OptionsPanel;
    public GameObject LobbyPanel;
    public GameObject QueuePanel;
    public RectTransform DuelWindow;

    [Header("Shop Panels")] 
    public GameObject ShopPanelBalls;
    public GameObject ShopPanelTrails;
     
    // Current active panel for simple transitions
    private GameObject currentActivePanel;

    //Current Active Window, ak nie je mozne nic stlacit lebo je open window, kliknutim vedla okna sa toto okno hned zatvori
    private RectTransform topWindow;
    //All windows that are open now
    private Stack<RectTransform> windows = new Stack<RectTransform> ();

    private void Awake ()
    {
        if (singleton != null)
        {
            // A second instance hands its LobbyPlayerList.playerList reference to the surviving
            // singleton's lobby panel before destroying itself. The kept panel then points at the
            // newly created list.
            singleton.LobbyPanel.GetComponent<LobbyPlayerList>().playerList = LobbyPanel.GetComponent<LobbyPlayerList>().playerList;
            Debug.LogWarning(GetType() + " - Singleton existuje");
            Destroy (gameObject);
            return;
        }
        
        singleton = this;
        currentActivePanel = MainPanel;

        DontDestroyOnLoad (gameObject);
        
        // Only the surviving instance reaches this line, so dialog and loading events are handled
        // once.
        dialogBox.SubscribeToEvents();
        loading.SubscribeToEvents();
        StartCoroutine(WaitForShopElementsInit());

        
    }

    /// <summary>
    /// Polls once per frame until ShopElementsInit.currentBall and currentTrail are both set, and
    /// only then hides the shop panel and its two sub-panels.
    /// </summary>
    private IEnumerator WaitForShopElementsInit()
    {
        while (ShopElementsInit.currentBall == null || ShopElementsInit.currentTrail == null)
        {
            yield return null;
        }
        ShopPanelBalls.SetActive(false);
        ShopPanelTrails.SetActive(false);
        ShopPanel.SetActive(false);
    }

    private void Update()
    {
        // On Android the back button arrives as Escape. In a scene whose name contains Menu the
        // first match wins: an active object named CloseButton anywhere in the scene, then a
        // BackButton child of the current panel, then QuitButton while the main panel is showing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SceneManager.GetActiveScene().name.Contains("Menu"))
            {
                if (currentActivePanel == null) return;
                
                var closeBtn = GameObject.Find("CloseButton");
                
                if (closeBtn != null)
                {
                    closeBtn.GetComponent<Button>().onClick.Invoke();
                    return;
                }
          
                var backButtonTransform = currentActivePanel.transform.Find("BackButton");
                if (backButtonTransform != null)
                {
                    var backButton = backButtonTransform.GetComponent<Button>();
                    backButton.onClick.Invoke();
                    return;
                }
                
                
                if (currentActivePanel == MainPanel)
                {
                    var quitButton = GameObject.Find("QuitButton").GetComponent<Button>();
                    quitButton.onClick.Invoke();
                }
            }
        }

        // If top window is set and we touch outside it, hide it
        if (topWindow != null && Input.touches.Length > 0 && Input.touches[0].phase == TouchPhase.Began)
        {
            // Only the first touch's Began phase counts, so one tap outside closes just the top
            // window, and the window beneath becomes topWindow.
            if (topWindow.gameObject.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(topWindow, Input.touches[0].position))
            {
                HideWindow(topWindow);
            }
        }
    }

    // Closes all active windows
    public void HideAllWindows ()
    {
        // Each HideWindow pops the next window into topWindow, so the loop stops once the stack is
        // empty.
        while (topWindow != null)
        {
            HideWindow (topWindow);
        }
    }
    

    public void BackButtonClick ()
    {
        
    }

    // Show and Hide the whole menu, UI wise
    public void ShowMenu ()
    {
        Kamera3DMenu.singleton.SetEnabled(true);
        MenuParent.SetActive (true);
    }

    public void HideMenu ()
    {
        Kamera3DMenu.singleton.SetEnabled(false);
        HideAllWindows();
        currentActivePanel.SetActive (false);
        // MainPanel is left active so the menu reopens on it the next time ShowMenu runs.
        MainPanel.SetActive (true);
        currentActivePanel = MainPanel;
        MenuParent.SetActive (false);
    }
    
    // [{Panels}] Back and foward

    public void SwitchToMainPanel ()
    {
        HideAllWindows();
        currentActivePanel.SetActive (false);
        MainPanel.SetActive(true);
        currentActivePanel = MainPanel;
    }



    public void SlideInPanel (GameObject panel)
    {
        // Only MainPanel is hidden here. Callers coming from another panel must hide that panel
        // first, as SwitchToLobbyPanel does.
        MainPanel.SetActive (false);
        panel.SetActive (true);
        panel.GetComponent<Animator> ().SetTrigger ("In");
        currentActivePanel = panel;
    }

    public void SlideOutPanel (GameObject panel)
    {
        var animator = panel.GetComponent<Animator> ();
        animator.SetTrigger ("Out");
        StartCoroutine (WaitOutEnd (animator, panel,null));
    }

    public void SlideOutPanel(GameObject panel,UnityAction callback)
    {
        var animator = panel.GetComponent<Animator>();
        animator.SetTrigger("Out");
        StartCoroutine(WaitOutEnd(animator, panel, callback));
    }

    IEnumerator WaitOutEnd (Animator animator, GameObject panel, UnityAction callback)
    {
        // Skipping a frame gives the Animator time to enter AnimOut after the trigger; the wait
        // then lasts while layer 0 is in that state. Without a callback the menu returns to
        // MainPanel. With one, the callback alone decides what shows next.
        yield return null;
        while (animator.GetCurrentAnimatorStateInfo (0).IsName ("AnimOut"))
            yield return null;
        panel.SetActive (false);

        if(callback != null)
        {
            callback.Invoke();
        }
        else
        {
            MainPanel.SetActive(true);
            currentActivePanel = MainPanel;
        }
    }
    
    public void OpenShop(GameObject shopPanel)
    {
        if (Kamera3DMenu.singleton != null)
            Kamera3DMenu.singleton.GoToShopPosition();
        SlideInPanel(shopPanel);
    }
    
    public void CloseShop(GameObject shopPanel)
    {
        if (Kamera3DMenu.singleton != null)
            Kamera3DMenu.singleton.BackFromShopPoistion();
        SlideOutPanel(shopPanel);
        
        // Both shop sub-panels slide out with the shop, so none stays active for the next visit.
        if (ShopPanelBalls.activeSelf)
        {
            SlideOutShop(ShopPanelBalls);
        }

        if (ShopPanelTrails.activeSelf)
        {
            SlideOutShop(ShopPanelTrails);
        }
    }
    
    
    public void ShowBallsPanel()
    {
        if (!ShopPanelBalls.activeInHierarchy)
        {
            SlideInShop(ShopPanelBalls,ShopPanelTrails);
        }
    }
    
    public void ShowTrailsPanel()
    {
        if (!ShopPanelTrails.activeInHierarchy)
        {
            SlideInShop(ShopPanelTrails,ShopPanelBalls);
        }
    }

    public void SlideInShop(GameObject panel,GameObject oldPanel)
    {

        if (oldPanel.activeSelf)
        {
            SlideOutShop(oldPanel);
        }
        
        panel.SetActive(true);
        panel.GetComponent<Animator> ().SetTrigger ("InShop");
        // Moved to last sibling so it draws over the old sub-panel while that one is still
        // animating out.
        panel.transform.SetAsLastSibling();

    }

    public void SlideOutShop (GameObject panel)
    {
        var animator = panel.GetComponent<Animator> ();
        animator.SetTrigger ("OutShop");
        StartCoroutine (WaitOutShopEnd (animator, panel));
    }

    IEnumerator WaitOutShopEnd (Animator animator, GameObject panel)
    {
        yield return null;
        while (animator.GetCurrentAnimatorStateInfo (0).IsName ("AnimOutShop"))
            yield return null;
        panel.SetActive (false);
    }

    // Window specific UI manipulation

    // Shows a window passed as argument, and sets it as the current top window
    public void ShowWindow (RectTransform window)
    {
        // The window's parent is what gets toggled, so each window needs its own parent. The
        // previous top window stays open underneath and is pushed onto the stack, so it returns as
        // topWindow when this one hides.
        window.parent.gameObject.SetActive (true);
        if (topWindow != null)
            windows.Push (topWindow);
        topWindow = window;
    }

    // Hides a window, next window (or none) becomes the top window
    public void HideWindow (RectTransform window)
    {
        window.parent.gameObject.SetActive (false);
        // This always pops, whichever window is passed, so windows should be hidden in the reverse
        // order they were shown.
        if (windows.Count > 0)
            topWindow = windows.Pop ();
        else
            topWindow = null;
    }

    public void ShowDuelWindow ()
    {
        ShowWindow (DuelWindow);
    }

    public void HideDuelWindow ()
    {
        HideWindow (DuelWindow);
    }

    public void ShowQueuePanel()
    {
        QueuePanel.SetActive(true);
    }

    public void HideQueuePanel()
    {
        QueuePanel.SetActive(false);
    }

    public void SwitchToLobbyPanel()
    {
        HideAllWindows();
        currentActivePanel.SetActive(false);
        SlideInPanel(LobbyPanel.gameObject);
    }

    public void LeaveLobby()
    {
        // The play panel slides in only after the lobby's out animation has ended, and MainPanel
        // is not shown in between.
        SlideOutPanel(LobbyPanel.gameObject, () =>
        {
            SlideInPanel(PlayPanel);
        });
    }

    public void ShowQuitPanel(RectTransform quitWindow)
    {
        // An interstitial is tried each time the quit window opens. If none is loaded, only a new
        // one is requested.
        ReklamySkript.instance.ZobrazInterstitial();
        singleton.ShowWindow(quitWindow);
    }

}
