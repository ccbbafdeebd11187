/*
 * Makes scene UI elements reachable through static fields, so other code needs no scene reference.
 * Awake copies the inspector-assigned instance fields into the statics. Start then either sets up
 * the power bar when a client controller exists, or shows the training notice in training matches.
 * The static helpers fade the scoreboard through the PanelManager on the same object. Each Awake
 * overwrites every static, so the last instance to wake wins, and readers must wait until Awake
 * has run.
 */
using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;
using Barebones.Networking;

public class GUIReferences : MonoBehaviour
{

    //static references
    public static PanelManager panelManager;
    /// <summary>
    /// Filled from scoreBoardRef in Awake and null before that, a case the scoreboard helpers check
    /// for.
    /// </summary>
    public static CanvasGroup scoreBoard;
    public static Text holeText;
    public static Text RoundTimeText;
    public static Text strokeText;
    public static Text parText;
    public static GameObject spectatePanel;
    public static CanvasGroup endGamePanel;
    public static CanvasGroup endGameStarsPanel;
    public static GameObject positionImage;
    public static Text trainingLBText;
    public static Text trainingEPText;
    public static Text strokesEndText;
    public static Text bestEndText;
    public static Text fruitsEndText;
    public static Text strokesEndStarsText;
    public static Transform starsEndParent;
    public static Text fruitsEndStarsText;
    public static Text gameEndText;
    public static Text waitingText;
    public static Button mainMenuEndButton;
    public static Button mainMenuEndStarsButton;
    public static Button resetButton;
    public static GameObject[] vypisy;
    public static Image powerBar;
    public static Button cameraButton;
    public static Button ballCameraButton;
    public static GameObject vypisEndLose;
    public static GameObject vypisEndWon;
    public static GameObject vypisEndTied;
    public static GameObject vypisOutOfTime;
    public static GameObject controls;

    //non static reference so we can edit in unity editor
    public CanvasGroup scoreBoardRef;
    public Text holeTextRef;
    public Text RoundTimeTextRef;
    public Text strokeTextRef;
    public Text parTextRef;
    public GameObject spectatePanelRef;
    public CanvasGroup endGamePanelRef;
    public CanvasGroup endGameStarsPanelRef;
    public GameObject positionImageRef;
    public Button resetButtonRef;
    public Button cameraButtonRef;
    public Button ballCameraButtonRef;
    public Text trainingTextLBRef;
    public Text trainingTextEPRef;
    public Text strokesEndTextRef;
    public Text bestEndTextRef;
    public Text fruitsEndTextRef;
    public Text strokesEndStarsTextRef;
    public Transform starsEndParentRef;
    public Text fruitsEndStarsTextRef;
    public Text gameEndTextRef;
    public Text waitingTextRef;
    public Button mainMenuEndButtonRef;
    public Button mainMenuEndStarsButtonRef;
    public GameObject[] vypisyRef;
    public Image powerBarRef;
    public GameObject vypisEndLoseRef;
    public GameObject vypisEndWonRef;
    public GameObject vypisEndTiedRef;
    public GameObject vypisOutOfTimeRef;
    public GameObject controlsRef;

    void Awake()
    {
        // Moves this object to the first sibling slot, so in a canvas it draws behind later
        // siblings.
        transform.SetAsFirstSibling();
        // The PanelManager must be on this same object, because HideScoreboard and ShowScoreboard
        // go through it.
        panelManager = GetComponent<PanelManager>();
        scoreBoard = scoreBoardRef;
        holeText = holeTextRef;
        RoundTimeText = RoundTimeTextRef;
        strokeText = strokeTextRef;
        parText = parTextRef;
        spectatePanel = spectatePanelRef;
        endGamePanel = endGamePanelRef;
        endGameStarsPanel = endGameStarsPanelRef;
        strokesEndText = strokesEndTextRef;
        bestEndText = bestEndTextRef;
        fruitsEndText = fruitsEndTextRef;
        mainMenuEndButton = mainMenuEndButtonRef;
        resetButton = resetButtonRef;
        vypisy = vypisyRef;
        powerBar = powerBarRef;
        waitingText = waitingTextRef;
        gameEndText = gameEndTextRef;
        cameraButton = cameraButtonRef;
        ballCameraButton = ballCameraButtonRef;
        // The names differ here: trainingTextLBRef feeds trainingLBText, and trainingTextEPRef
        // feeds trainingEPText.
        trainingLBText = trainingTextLBRef;
        trainingEPText = trainingTextEPRef;
        positionImage = positionImageRef;
        vypisEndLose = vypisEndLoseRef;
        vypisEndTied = vypisEndTiedRef;
        vypisEndWon = vypisEndWonRef;
        vypisOutOfTime = vypisOutOfTimeRef;
        starsEndParent = starsEndParentRef;
        strokesEndStarsText = strokesEndStarsTextRef;
        fruitsEndStarsText = fruitsEndStarsTextRef;
        mainMenuEndStarsButton = mainMenuEndStarsButtonRef;
        controls = controlsRef;
    }

    void Start()
    {
        bool trainingMode = false;
        // When a client controller is present, only the power bar is set up, the match type is
        // never checked, and both training texts end up hidden.
        if (MSFClientController.singleton != null)
        {
            PowerBarFillControl.Initialize(powerBar);
        }
        else if (RoundManager.singleton.matchType == MatchType.Training)
        {
            // Multiplying by 100 shows the fraction as a percentage, so 0.5 reads as 50%.
            trainingLBText.text = "In trainning mode you get only " + LobbyInfo.trainingMultiplier * 100 + "% of collected fruit";
            trainingEPText.text = "In trainning mode you get only " + LobbyInfo.trainingMultiplier * 100 + "% of collected fruit";
            trainingMode = true;
        }

        // This runs on every path, so the notices stay hidden outside training.
        trainingLBText.gameObject.SetActive(trainingMode);
        trainingEPText.gameObject.SetActive(trainingMode);
    }

    public static void HideScoreboard()
    {
        // Unity's bool check also treats a destroyed panel as missing, so calls made before Awake
        // or after the panel is gone do nothing.
        if (!scoreBoard)
            return;
        
        panelManager.HideWindowFade(scoreBoard);
    }

    public static void ShowScoreboard()
    {
        if (!scoreBoard)
            return;

        panelManager.ShowWindowFade(scoreBoard);
    }

}
