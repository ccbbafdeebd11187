/*
 * Manages in-game GUI buttons and whether the player's shot controls are available. Awake makes
 * this instance the static singleton, destroying the GameObject of any previous one. When
 * connected to the master server, a copy not tagged GUI deactivates itself and stops persisting
 * across scenes. Start wires the disconnect button to the client or host handler, and in training
 * matches also wires the restart button. Panels that open and close go through a shared static
 * counter, so the controls collider is re-enabled only once all of them are closed.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

public class ButtonManagerScript : MonoBehaviour
{
    public static ButtonManagerScript singleton;

    public GameObject ScoreBoard;

    public Button disconnectBtn;

    public Button restartBtn;

    private static int pocetPanelov;

    void Awake()
    {
        if (singleton != null)
        {
            Destroy(singleton.gameObject);
            Debug.LogError("singleton zniceny");
        }
        singleton = this;
        if (Barebones.MasterServer.Msf.Client.Connection != null && Barebones.MasterServer.Msf.Client.Connection.IsConnected)
        {
            if (this.gameObject.tag != "GUI")
            {
                this.GetComponent<DontDestroyOnLoad>().dontDestroyOnLoad = false;
                this.gameObject.SetActive(false);
            }
        }
    }

    void Start()
    {
        pocetPanelov = 0;
        this.disconnectBtn.onClick.RemoveAllListeners();
        if (!UnetNetworkManager.sSingleton.isServer)
        {
            this.disconnectBtn.onClick.AddListener(UnetNetworkManager.sSingleton.OnDisconnectClientClick);
        }
        else
        {
            this.disconnectBtn.onClick.AddListener(UnetNetworkManager.sSingleton.OnDisconnectHostClick);
        }

        if (RoundManager.singleton != null && RoundManager.singleton.matchType == MatchType.Training)
        {
            this.restartBtn.onClick.AddListener(OnRestartClick);
        }
    }

    public void ShowScoreBoard()
    {
        ScoreBoard.SetActive(true);
        VypniOvladanie();
    }

    public void ShowPreGui()
    {
        SetClickColliderEnabled(false);
        VypniOvladanie();

    }

    public void HidePreGui()
    {
        SetClickColliderEnabled(true);
        ZapniOvladanie();

    }

    public void CloseScoreBoard()
    {
        SetClickColliderEnabled(true);
        ZapniOvladanie();
    }

    public void NextPlayer()
    {
        PlayerReferences.localPlayer.GetComponent<PlayerNetworkManager>().SwitchToNextPlayer();
    }
    public void PreviousPlayer()
    {
        PlayerReferences.localPlayer.GetComponent<PlayerNetworkManager>().SwitchToPreviousPlayer();
    }

    public void SetClickCollider(bool enabled)
    {
        SetClickColliderEnabled(enabled);
    }

    /// <summary>
    /// Counts open panels: each disable increments and each enable decrements. Disabling applies at
    /// once; enabling applies only when the count reaches zero, so with two panels open the first
    /// close leaves the collider off. The count is clamped back to zero when enables outnumber
    /// disables.
    /// </summary>
    public static void SetClickColliderEnabled(bool enabled)
    {
        if (!enabled)
        {
            pocetPanelov++;
        }
        else
        {
            pocetPanelov--;
        }
        if ((enabled && pocetPanelov <= 0) || !enabled)
        {
            ClickRenderLineScript.singleton.EnableControlsCollider(enabled);
            if (pocetPanelov < 0)
                pocetPanelov = 0;
        }
    }

    public static void ResetPocetPanelov()
    {
        pocetPanelov = 0;
    }

    public void OnRestartClick()
    {
        PlayerReferences.localPlayer.GetComponent<PlayerNetworkManager>().RestartHole();
        ZapniOvladanie();
    }

    public void ResetClick()
    {
        VypniOvladanie();
    }

    public void ResetNoClick()
    {
        ZapniOvladanie();
    }

    /// <summary>
    /// Acts only for control scheme index 1, hiding the controls GUI and clearing the aiming line;
    /// ZapniOvladanie reverses this by showing the GUI and restarting the render.
    /// </summary>
    public void VypniOvladanie()
    {
        if (ControlsController.actualControlsIndex == 1)
        {
            GUIReferences.controls.SetActive(false);
            PlayerReferences.localPlayer.GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().ClearLineRenderer(true);
        }
    }

    public void ZapniOvladanie()
    {
        if (ControlsController.actualControlsIndex == 1)
        {
            GUIReferences.controls.SetActive(true);
            PlayerReferences.localPlayer.GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().StartRender();

        }
    }
}
