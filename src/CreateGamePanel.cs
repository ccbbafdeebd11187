/*
 * One dialog serves both creating a training game and challenging a friend. Each Show method sets
 * the title and button text, swaps the create button's click handler and opens the window through
 * MenuPanelManager. CancelChallenge asks the master server to cancel the stored challenge and
 * closes the waiting panel on success.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class CreateGamePanel : MonoBehaviour
{
    public Text Title;

	public WaitingPanel waitingPanel;


    public Text buttonText;

    public Button createButton;

	ChallengePacket packet;

    string titlePrefix = "Challenge";

	void Awake ()
	{
    }

    public void ShowTraining()
    {
        Title.text = "Create Training";
        buttonText.text = "Create";
        // Removing listeners first stops handlers from the other mode piling up on the shared
        // button.
        createButton.onClick.RemoveAllListeners();
        createButton.onClick.AddListener(OnTrainingClick);
        MenuPanelManager.singleton.ShowWindow(transform.GetChild(0).GetComponent<RectTransform>());
    }

    public void ShowChallenge(ChallengePacket packet)
    {
        this.packet = packet;
        Title.text = titlePrefix + " "+packet.UserTo;
        buttonText.text = "Challenge";
        createButton.onClick.RemoveAllListeners();
        createButton.onClick.AddListener(OnChallengeClick);
        MenuPanelManager.singleton.ShowWindow(transform.GetChild(0).GetComponent<RectTransform>());
    }

	public void OnTrainingClick()
	{

        UnetNetworkManager.sSingleton.StartTraining();


    }

    public void OnChallengeClick()
    {
        MSFClientController.singleton.SendChallengeRequest(packet);
    }

	public void CancelChallenge ()
	{
		// Request cancelation of the challenge
		var msg = Msf.Create.Message (MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, packet);

		Msf.Client.Connection.SendMessage (msg, (status, response) =>
		{
			// On failure, an error dialog is shown, the response is logged and the waiting panel
			// is left open.
			if (status != ResponseStatus.Success)
			{
				Msf.Events.Fire (Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError ("Something went wrong. Can't cancel challenge, try again later"));
				Debug.LogError (GetType () + " | Problem with canceling challenge request - " + response.AsString ());
				return;
			}

            waitingPanel.Close();
        });
	}
   }
