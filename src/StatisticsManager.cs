/*
 * Shows the player's games, wins and win rate, and fills three leaderboard panels from one server
 * reply. Enabling the object or pressing refresh sends a request over the master server
 * connection. The reply holds one leaderboard per panel, in the same order as topPanels. The
 * visible panel is rebuilt at once and the others one step per frame in a coroutine while a
 * spinner rotates. The Top click handlers swap the shown panel and store it in activePanelIndex,
 * which also decides which panel the next refresh rebuilds first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StatisticsManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; later instances leave it unchanged.
	/// </summary>
	public static StatisticsManager instance;
	
	public Text totalGamesText;
	public Text winsText;
	public Text percentageWinText;
    public GameObject refreshButton;
	public RotatingImage refreshingImage;

	[Header("Top 10 panels")]
	public Transform[] topPanels;

	[Header("Prefab")]
	public GameObject playerEntryPrefab;

	int activePanelIndex;

	void Awake ()
	{
		if (instance == null)
			instance = this;
	}

	void Start()
	{
		activePanelIndex = 0;
	}

	public void SetPlayerStats(int totalGames, int wins, int elo1, int elo9, int elo18)
	{
		totalGamesText.text = totalGames.ToString ();
		winsText.text = wins.ToString ();
		// Win rate is a percentage rounded to two decimals: 2 wins of 3 games gives round(6666.67)
		// = 6667, shown as 66.67. Zero games shows 0 instead of dividing by zero.
		percentageWinText.text = (totalGames > 0 ? Mathf.Round((10000f * wins / totalGames)) / 100f : 0f).ToString();
	}

    public void OnEnable()
    {
        // Runs every time the statistics screen becomes active, so reopening it always requests
        // fresh tables.
        RefreshTables();
    }

	void RefreshTables()
	{
		// Without a connection the request can't be sent, so the player sees an error dialog and
		// the tables keep their previous rows.
		if (!Barebones.MasterServer.Msf.Client.Connection.IsConnected)
		{
			Barebones.MasterServer.Msf.Events.Fire(Barebones.MasterServer.Msf.EventNames.ShowDialogBox, Barebones.MasterServer.DialogBoxData.CreateError("Not connnected to server"));
			Barebones.MasterServer.Logs.Error("Not connected to server, can't get 'TOP PLAYERS'");
			return;
		}

		// The same user name is compared against leaderboard entries in FillTable to highlight the
		// player's own row.
		Barebones.Networking.IMessage toSend = Barebones.Networking.MessageHelper.Create(MsgOperationCode.LEADERBOARD, ReklamySkript.uzivatelskeMeno);
		Barebones.MasterServer.Msf.Client.Connection.SendMessage(toSend, (status, response) =>
			{
				if (status != Barebones.Networking.ResponseStatus.Success)
				{
					Barebones.MasterServer.Msf.Events.Fire(Barebones.MasterServer.Msf.EventNames.ShowDialogBox, Barebones.MasterServer.DialogBoxData.CreateError("Something went wrong"));
					Barebones.MasterServer.Logs.Error("Can't get top players from server, because response status is: " + status);
					return;
				}

				if (response == null)
				{
					Barebones.MasterServer.Msf.Events.Fire(Barebones.MasterServer.Msf.EventNames.ShowDialogBox, Barebones.MasterServer.DialogBoxData.CreateError("Something went wrong"));
					Barebones.MasterServer.Logs.Error("Can't get top players from server, because response is NULL");
					return;
				}

				// The list is indexed by panel, so it needs at least as many leaderboards as there
				// are panels used below.
				var leaderboards = response.DeserializeList<LeaderboardPacket>(() => new LeaderboardPacket()).ToList();

				// START ROTATING UI IMAGE
				refreshingImage.StartRotate();
				// Destroy is deferred, so the old rows are removed at the end of this frame while
				// the new rows are added now.
				ClearTable(topPanels[activePanelIndex]);
				FillTable(topPanels[activePanelIndex], leaderboards[activePanelIndex]);

				// The hidden panels are rebuilt across later frames so that all the instantiation
				// doesn't land in a single frame.
				StartCoroutine(SlowRefresh(leaderboards, activePanelIndex));
			});
	}

	IEnumerator SlowRefresh (List<LeaderboardPacket> tables, int refreshedTable)
	{
		for (int i = 0; i < tables.Count; i++)
		{
			if (i == refreshedTable)
				continue;

			// Each yield waits one frame, so every hidden panel takes three frames: clear, fill,
			// then a pause before the next panel.
			yield return null;

			// remove current entries
			ClearTable(topPanels[i]);

			yield return null;

			// fill with new entries
			FillTable(topPanels[i], tables[i]);

			yield return null;
		}
	
		// STOP ROTATING UI IMAGE
		refreshingImage.StopRotate();
	}

	void FillTable(Transform parent, LeaderboardPacket leaderboardPacket)
	{
		// Tracks whether the player is among the top rows. If not, an extra highlighted row built
		// from localPlayer is added below them.
		bool localPlayerAdded = false;
		bool isLocalPlayer = false;
		
		
		// Reads at most five entries from topPlayers.
		for (int i = 0; i < 5 && i < leaderboardPacket.topPlayers.Count; i++)
		{
			LeaderboardPlayer player = leaderboardPacket.topPlayers[i];
			
			GameObject playerObject = Instantiate (playerEntryPrefab, parent, false);

			isLocalPlayer = player.Username == ReklamySkript.uzivatelskeMeno;
			
			playerObject.GetComponent<StatisticsPlayerEntry>().Initialize(player.Position, player.Username, player.Rating, isLocalPlayer);

			if (isLocalPlayer)
				localPlayerAdded = true;
			
			// Rows 0, 2 and 4 get a changed background alpha, which stripes the table.
			if (i % 2 == 0)
			{
				Image panelBackground = playerObject.GetComponent<Image>();
				
				Color tempColor = panelBackground.color;
				tempColor.a += 20 / 255f;
				panelBackground.color = tempColor;
			}

			
			playerObject = null;
		}

		if (!localPlayerAdded)
		{
			LeaderboardPlayer player = leaderboardPacket.localPlayer;
			
			GameObject playerObject = Instantiate (playerEntryPrefab, parent, false);
			
			playerObject.GetComponent<StatisticsPlayerEntry>().Initialize(player.Position, player.Username, player.Rating, true);
			
			playerObject = null;
		}
	}

	void ClearTable(Transform parent)
	{
		// Destroying children while iterating over them works because Destroy only marks objects
		// for removal at the end of the frame.
		foreach (Transform child in parent)
		{
			Destroy (child.gameObject);
		}
	}

	public void OnRefreshClick()
	{
		RefreshTables ();
	}

	#region PANEL SELECTING METHODS

	public void OnTop1Click()
	{
		// Each handler hides the current panel and shows the chosen one. Indices 0, 1 and 2 belong
		// to the Top1, Top9 and Top18 buttons.
		if (activePanelIndex == 0)
			return;

		topPanels[activePanelIndex].gameObject.SetActive (false);
		activePanelIndex = 0;
		topPanels[activePanelIndex].gameObject.SetActive (true);
	}

	public void OnTop9Click()
	{
		if (activePanelIndex == 1)
			return;

		topPanels[activePanelIndex].gameObject.SetActive (false);
		activePanelIndex = 1;
		topPanels[activePanelIndex].gameObject.SetActive (true);
	}

	public void OnTop18Click()
	{
		if (activePanelIndex == 2)
			return;

		topPanels[activePanelIndex].gameObject.SetActive (false);
		activePanelIndex = 2;
		topPanels[activePanelIndex].gameObject.SetActive (true);
	}

	#endregion
}
