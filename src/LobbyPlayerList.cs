using Barebones.MasterServer;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LobbyPlayerList : MonoBehaviour, ILobbyListener
{
	public static LobbyPlayerList singleton;

	public static byte disabledAlpha = 100;

	public LobbyChatUi chat;
	public GameObject userPrefab;
	public Text lobbyName;
	public Text gameStatus;
	public Transform playerList; // zoznam - prefaby do nej sa instanciuju
	public Image map;
	public Image random;
	public JoinedLobby JoinedLobby { get; protected set; }

	protected Dictionary<string, LobbyPlayer> Users;
	public string CurrentUser { get; protected set; }
	public Toggle ReadyToggle;
	public Button leaveButton;
	protected bool IsReady;
	private int positionIndex = 0;
	private bool isStarting = false;

	private void Awake()
	{
		if (singleton != null)
		{
			Destroy(this.gameObject);
			Debug.LogError(GetType() + " | Awake() instancia singletonu uz existuje -> destroy novy singleton - " + this.gameObject.name);
		}
		else
			singleton = this;
		Msf.Connection.SetHandler(MsgOperationCode.LOBBY_KICK_MEMBER, message => KickPlayer(message.Deserialize(new LobbyKickMemberPacket()).MemberName));
	}

	private void InitializeCollections()
	{
		Users = Users ?? new Dictionary<string, LobbyPlayer>();
	}

	/// <summary>
	/// Spawns a prefab for each player (teams) in the list
	/// </summary>
	private LobbyPlayer CreateUserView(LobbyMemberData data)
	{
		var isCurrentPlayer = data.Username == CurrentUser;

		// Instantiate prefab
		GameObject userViewInst = Instantiate(userPrefab);
		userViewInst.name = data.Username;

		// Set parent for instantiation transform
		Transform parent = null;

		// If its current player prefab (base player instance) display him on the last position
		if (!isCurrentPlayer)
		{
			while (Users.Values.Any(user => user.transform.parent == playerList.GetChild(positionIndex)))
				positionIndex++;
			parent = playerList.GetChild(positionIndex);
			positionIndex++;
		}
		else
			parent = playerList.GetChild(playerList.childCount - 1); // current user is on last position

		userViewInst.transform.SetParent(parent, false);
		userViewInst.transform.position = parent.position;
		userViewInst.transform.rotation = parent.rotation;

		var playerComponent = userViewInst.GetComponent<LobbyPlayer>();
		playerComponent.Reset();
		playerComponent.gameObject.SetActive(true);
		playerComponent.IsCurrentPlayer = isCurrentPlayer;
		playerComponent.Setup(data, JoinedLobby.Data.GameMaster == CurrentUser
			&& !playerComponent.IsCurrentPlayer);

		if (data.Username == CurrentUser)
			IsReady = data.IsReady;

		return playerComponent;
	}

	private void Setup(JoinedLobby lobby)
	{
		// Clear previously loaded stuff
		Reset();

		CurrentUser = lobby.Data.CurrentUserUsername;

		// Display lobby name
		lobbyName.text = lobby.LobbyName;

		//skontroluj aktualnu mapu a ci je random
		if (lobby.Properties.ContainsKey(CustomSpawner.IS_RANDOM))
		{
			var randomValue = bool.Parse(lobby.Properties[CustomSpawner.IS_RANDOM]);
			random.color = randomValue ? new Color32(0, 0, 0, 255) : new Color32(0, 0, 0, disabledAlpha);
		}

		if (lobby.Properties.ContainsKey(CustomSpawner.LEVEL))
		{
			var mapIndex = int.Parse(lobby.Properties[CustomSpawner.LEVEL]);
			map.sprite = MapManager.singleton.mapParent.GetChild(mapIndex).GetComponent<Image>().sprite;
		}

		// Clear the users dictionary
		Users.Clear();

		positionIndex = 0;

		// Update my member properties
		Msf.Client.Lobbies.SetMyProperties(LobbyInfo.properties, (success, error) =>
		{
			if (!success)
			{
				Debug.LogError(error);
				Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong, try again"));
				OnLeaveClick();
			}
		});

		// Create view for each member
		foreach (var member in lobby.Members)
			Users.Add(member.Key, CreateUserView(member.Value));

		// Look for ready status
		if (lobby.Members.ContainsKey(CurrentUser))
			IsReady = lobby.Members[CurrentUser].IsReady;

		OnLobbyStateChange(lobby.State);
		OnMasterChanged(lobby.Data.GameMaster);

		UpdateReadyButton();
	}

	/// <summary>
	/// Clears up the window
	/// </summary>
	public void Reset()
	{
		isStarting = false;
		leaveButton.interactable = true;

		InitializeCollections();

		// Clear the title
		lobbyName.text = "Lobby";

		// Reset user views
		foreach (var userView in Users)
		{
			if (userView.Value != null && userView.Value.gameObject != null)
				userView.Value.Reset();
		}
		Users.Clear();

		ClearSpawnPoints();

		if (chat != null)
			chat.Clear();
	}

	private void ClearSpawnPoints()
	{
		if (playerList == null) return;

		foreach (Transform player in playerList)
		{
			//Vymaze vsetkych instantiate hracov
			foreach (Transform instance in player)
			{
				Destroy(instance.gameObject);
			}
		}
	}

	

	/// <summary>
	/// When user clicks start
	/// </summary>
	public void OnStartClick()
	{
		StartGame();
	}

	/// <summary>
	/// Callback for back button
	/// </summary>
	public void OnBackClick()
	{
		OnLeaveClick();
	}

	public virtual void OnReadyClick(bool ready)
	{
		IsReady = ready;
		JoinedLobby.SetReadyStatus(IsReady);
	}

	/// <summary>
	/// Change the status
	/// </summary>
	protected virtual void UpdatePlayerStates()
	{
		var isVisible = AreUserReadyStatesVisible();
		foreach (var user in Users.Values)
			user.SetReadyStatusVisibility(isVisible);
	}

	/// <summary>
	/// Only show ready statuses when we are in preparation
	/// </summary>
	/// <returns></returns>
	protected bool AreUserReadyStatesVisible()
	{
		return JoinedLobby.State == LobbyState.Preparations && JoinedLobby.Data.EnableReadySystem;
	}

	/// <summary>
	/// Only game master can start a game
	/// </summary>
	private void StartGame()
	{
		JoinedLobby.StartGame((successful, error) =>
		{
			if (!successful)
				Logs.Error(error);
		});
	}

	/// <summary>
	/// Join a next game
	/// </summary>
	public void JoinGame()
	{
		// Get room access, provide callback action
		JoinedLobby.GetLobbyRoomAccess((access, error) =>
		{
			// Error check
			if (access == null)
			{
				Logs.Error("Failed: " + error);
				return;
			}

			OnRoomAccessReceived(access);
		});
	}

	/// <param name="access"></param>
	public virtual void OnRoomAccessReceived(RoomAccessPacket access)
	{
		//Start the game
		MSFClientController.singleton.GoToStateConnectingToGameServer(access);
	}

	public void RemoveUser(string username, LobbyPlayer view)
	{
		if (!Users.ContainsKey(username) || Users[username] != view)
			return;

		Users.Remove(username);
	}

	#region ILobbyListener callbacks

	/// <summary>
	/// Update lobby ready button based on current preparation status
	/// </summary>
	protected virtual void UpdateReadyButton()
	{
		var me = Users[CurrentUser];
		ReadyToggle.gameObject.SetActive(JoinedLobby.Data.EnableReadySystem && JoinedLobby.State == LobbyState.Preparations);

		if (ReadyToggle.isOn != me.IsReady)
			ReadyToggle.isOn = me.IsReady;
	}

	/// <param name="lobby"></param>
	public virtual void Initialize(JoinedLobby lobby)
	{
		JoinedLobby = lobby;
		Setup(lobby);
	}

	/// <param name="member"></param>
	/// <param name="property"></param>
	/// <param name="value"></param>
	public virtual void OnMemberPropertyChanged(LobbyMemberData member, string property, string value)
	{
		// Update property
		member.Properties[property] = value;

		if (property == LobbyInfo.BALL_INDEX_PROPERTY)
			Users[member.Username].SetBallIndex(int.Parse(value));
		else if (property == LobbyInfo.TRAIL_INDEX_PROPERTY)
			Users[member.Username].SetTrailIndex(int.Parse(value));
	}

	/// <param name="member"></param>
	public virtual void OnMemberJoined(LobbyMemberData member)
	{
		// Set up
		Users.Add(member.Username, CreateUserView(member));
		chat.OnPlayerJoined(member.Username);
	}

	/// <param name="member"></param>
	public virtual void OnMemberLeft(LobbyMemberData member)
	{
		// If the player list has member view that left
		LobbyPlayer view;
		Users.TryGetValue(member.Username, out view);

		if (view == null)
			return;

		// Remove him from the list, no need to look for team, because every
		// view of the user is destroyed
		Users.Remove(member.Username);
		view.DestroyMe();
		positionIndex = Mathf.Min(positionIndex, view.transform.parent.GetSiblingIndex()); //vrati index aby prisiel dalsi hrac na spravne miesto

		chat.OnPlayerLeft(member.Username);
	}

	/// <summary>
	/// Callback that is called when player leaves current lobby
	/// </summary>
	public virtual void OnLobbyLeft()
	{
		Reset();
	}

	/// <summary>
	/// Callback that is fired when chat message is received
	/// </summary>
	/// <param name="packet"></param>
	public virtual void OnChatMessageReceived(LobbyChatPacket packet)
	{
		chat.OnMessageReceived(packet);
	}

	/// <param name="property"></param>
	/// <param name="value"></param>
	public virtual void OnLobbyPropertyChanged(string property, string value)
	{
	}

	/// <param name="masterUsername"></param>
	public virtual void OnMasterChanged(string masterUsername)
	{
		foreach (var user in Users.Values)
			user.SetMaster(user.RawData.Username == masterUsername, masterUsername == CurrentUser && !user.IsCurrentPlayer);
	}

	/// <param name="member"></param>
	/// <param name="isReady"></param>
	public virtual void OnMemberReadyStatusChanged(LobbyMemberData member, bool isReady)
	{
		// Fetch view for this user
		LobbyPlayer userView;
		Users.TryGetValue(member.Username, out userView);

		if (userView == null)
			return;

		userView.SetReady(isReady);

		// Update current user
		if (member.Username == CurrentUser)
		{
			IsReady = isReady;
			UpdateReadyButton();
		}
	}

	/// <summary>
	/// Callback that is fired when member leaves his current team,
	/// and joins a new one
	/// </summary>
	/// <param name="member"></param>
	/// <param name="team"></param>
	public virtual void OnMemberTeamChanged(LobbyMemberData member, LobbyTeamData team)
	{
	}

	/// <param name="statusText"></param>
	public virtual void OnLobbyStatusTextChanged(string statusText)
	{
		gameStatus.text = statusText;

		//blokanie back button a prebiehajuca deta animation
		if (statusText == "Starting game server")
		{
			isStarting = true;
			leaveButton.interactable = false;
        }
	}

	/// <param name="state"></param>
	public virtual void OnLobbyStateChange(LobbyState state)
	{
		UpdateReadyButton();
		UpdatePlayerStates();

		if (state == LobbyState.GameInProgress)
			JoinGame();
	}

	#endregion

	public void OnDestroy()
	{
		if (JoinedLobby != null && JoinedLobby.Listener.Equals(this))
			JoinedLobby.SetListener(null);
	}

	/// <summary>
	/// Leave this lobby when this is called
	/// </summary>
	public virtual void OnLeaveClick()
	{
		if (!isStarting)
		{
			JoinedLobby.Leave(() =>
			{
				MenuPanelManager.singleton.LeaveLobby();
				if (Kamera3DMenu.singleton != null)
					Kamera3DMenu.singleton.BackFromLobbyPosition();
				positionIndex = 0;
			});
		}
	}

	public void KickPlayer(string username)
	{
		if (Users[username].IsCurrentPlayer)
		{
			JoinedLobby.Leave(() =>
			{
				positionIndex = 0;
			});
			Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateInfo("You have been kicked from lobby"));
			MenuPanelManager.singleton.LeaveLobby();
		}
	}
}
