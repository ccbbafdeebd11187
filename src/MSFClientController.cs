/*
 * Runs the client side of a Barebones master-server session as one persistent state machine. It
 * connects to the master server, runs a GPS step and a server login, and then, from the
 * between-games state, handles the matchmaking queue, lobbies, friend challenges and the
 * connection to a game server. Each GoToState method sets clientState, and later callbacks and
 * button handlers check that value before acting. Only one timeout coroutine
 * (backgroundEnumerator) and one loading promise (promise) are held at a time, and states stop or
 * finish them when their wait is over. Master-server events, game-server socket events and UI
 * buttons all lead into these state methods.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Barebones.Logging;
using Barebones.MasterServer;
using Barebones.Networking;
using Logs = Barebones.MasterServer.Logs;
using Logger = Barebones.Logging.BmLogger;


public class MSFClientController : MonoBehaviour {

    /// <summary>
    /// Set by the first instance in Awake; other scripts reach this controller through it, and any
    /// later instance destroys itself.
    /// </summary>
    public static MSFClientController singleton;

    public Text queueWaitingText;
    public Button cancelButton;
    public Button goOnlineButton;
    public RectTransform createWindow;

    /// <summary>
    /// Scene loaded by OnConnectToGameServer once a matchmaking game server has been assigned.
    /// </summary>
    public SceneField connectionScene;

    /// <summary>
    /// Enabled after login and disabled in GoToStateOffline, so they are only interactable while
    /// logged in.
    /// </summary>
    public Button[]       onlineButtons;
    public WaitingPanel   challengeWaitingPanel;

    public GameObject loadingPanel;
    public Button PlayPanelsButton;
    public StatisticsManager statsManager;

    [Space]
    public float trainingMultiplier = 0.2f;

    [Space]
    public string ServerIp = "127.0.0.1";
    public int ServerPort = 5000;
    /// <summary>
    /// Picks the socket type for the game-server connection in SetupGameServerSocket:
    /// ClientSocketWs when true, ClientSocketUnet otherwise.
    /// </summary>
    public bool useWs = false;
    public LogLevel LogLevel = LogLevel.Info;
    public Logger Logger = Msf.Create.Logger(typeof(MSFClientController).Name);

    /// <summary>
    /// Timeouts in seconds, each given to CoroutineUtils.StartWaiting. Its timeout callback moves
    /// to the matching failure state.
    /// </summary>
    private float ConnectToMasterTimeout = 10f;
    public float ConnectToGameServerTimeout = 15f;
    public float LoginTimeout = 5f;
    /// <summary>
    /// Also appears in the dialog text of GoToStateFailedToGetGame, so the message reads "300
    /// seconds" with the default value.
    /// </summary>
    private float RequestedGameTimeout = 300f;

    [Header("PREFABS")]
    public GameObject GUIPrefab;


    /// <summary>
    /// Connection to the game server, created anew by SetupGameServerSocket and set to null by each
    /// path that tears it down. GoToStateDisconnectedFromGameServer relies on it being non-null.
    /// </summary>
    private IClientSocket gameServerSocket;

    /// <summary>
    /// Current state, compared by the login callbacks, queue buttons and the join and challenge
    /// methods to decide which path to take.
    /// </summary>
    private ClientState clientState;

    /// <summary>
    /// Set in GoToStateGameEnded and cleared in OnSceneLoaded, so the loading promise is finished
    /// once the menu scene has loaded after a game.
    /// </summary>
    private bool gameEnded;

    /// <summary>
    /// The single promise from the ShowLoading event. FinishPromise ends it and clears the field,
    /// so it is safe to call when nothing is showing.
    /// </summary>
    private EventsChannel.Promise promise;

    /// <summary>
    /// The single running timeout coroutine. StopBackgroundEnumerator stops and clears it when the
    /// awaited event arrives.
    /// </summary>
    private IEnumerator backgroundEnumerator;

    /// <summary>
    /// Raised by the two GoToStateConnectingToGameServer overloads. Awake subscribes the
    /// scene-loading handlers to them.
    /// </summary>
    public event Action<GameServerMatchDetailsPacket> ConnectToGameServer;
    public event Action<RoomAccessPacket> ConnectToGameServerLobby;
    public event Action GameStarted;
    public event Action GameEnded;

    private void Awake() {

        // Because the object survives scene loads, a scene that contains the controller again
        // creates a duplicate; the duplicate is destroyed before it subscribes to anything.
        if (singleton != null) {
            Debug.LogWarning(this.GetType() + " | Awake() instancia singletonu uz existuje -> destroy - "+gameObject.name);
            Destroy(gameObject);
            return;
        }
        singleton = this;

        // Seeds Unity's random generator with the last four digits of the tick count, so the seed
        // is between 0 and 9999. For example, ticks ending in 5123456 give the seed 3456.
        UnityEngine.Random.InitState((int)(DateTime.Now.Ticks % 10000));

        Logger.LogLevel = LogLevel;
        Msf.Connection.Connected += Connected;
        Msf.Connection.Disconnected += Disconnected;
        Msf.Client.Auth.LoggedIn += OnLoggedIn;
        Msf.Client.Auth.LoggedOut += OnLoggedOut;
        GameStarted += OnGameStart;
        GameEnded += OnGameEnded;
        ConnectToGameServer += OnConnectToGameServer;
        ConnectToGameServerLobby += OnConnectToGameServerLobby;
        // Clearing the existing listeners leaves GoToStateInitial as the button's only action, so
        // a click restarts the whole connect-and-login chain.
        goOnlineButton.onClick.RemoveAllListeners();
        goOnlineButton.onClick.AddListener(GoToStateInitial);
        // Keeps the controller alive through the game scene and the NewMenu reload that happen
        // during a match.
        DontDestroyOnLoad(gameObject);
        // Starts the connection chain: Initial leads to ConnectingToMaster, then Connected to
        // ConnectedToMaster, then the GPS step, then the server login, and finally BetweenGames.
        GoToStateInitial();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Finishes the loading promise only when NewMenu loads after a game has ended. Other scene
    /// loads leave the promise and the flag untouched.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "NewMenu" && gameEnded)
        {
            FinishPromise();
            gameEnded = false;
        }
    }

    private void OnDestroy()
    {
        // Duplicates return from Awake before subscribing, so only the registered singleton has a
        // sceneLoaded handler to remove.
        if (singleton != this)
        {
            return;
        }


        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Handler for ConnectToGameServer. It loads the connection scene and reports the InGame status
    /// to the friends service through ChangeStatus.
    /// </summary>
    private void OnConnectToGameServer(GameServerMatchDetailsPacket packet) {
        Logger.Info("Connected to game server");
        {
            SceneManager.LoadScene(connectionScene.SceneName);
        }
        ChangeStatus(FriendStatus.InGame);
    }

    /// <summary>
    /// Handler for ConnectToGameServerLobby. The scene to load comes from the room packet rather
    /// than from connectionScene.
    /// </summary>
    private void OnConnectToGameServerLobby(RoomAccessPacket packet) {
        Logger.Warn($"Connected to game server lobby - [{packet.RoomPort}]  [{packet.AssignedPort}] {packet.SceneName}");
        SceneManager.LoadScene(packet.SceneName);
        ChangeStatus(FriendStatus.InGame);
    }

    public void OnGameStart() {
        Logger.Warn("Starting game");
    }

    /// <summary>
    /// Finish(null) ends the promise and the field is cleared, so a second call does nothing.
    /// </summary>
    public void FinishPromise() {
        if (promise != null) {
            promise.Finish(null);
            promise = null;
        }
    }

    public void HideMenu()
    {
        MenuPanelManager.singleton.HideMenu();
    }

    /// <summary>
    /// Started by name, so the string must match the coroutine method below.
    /// </summary>
    private void OnGameEnded() {
        Logger.Warn("Ending game");
        StartCoroutine("ChangeToMenuScene");
    }

    /// <summary>
    /// Loads NewMenu asynchronously, checking isDone once per frame, so ShowMenu only runs after
    /// the scene has finished loading.
    /// </summary>
    private IEnumerator ChangeToMenuScene()
    {
        ReklamySkript.instance.ZobrazInterstitial();

        var async = SceneManager.LoadSceneAsync("NewMenu");
        while (!async.isDone)
        {
            yield return null;
        }

        MenuPanelManager.singleton.ShowMenu();
    }

    #region Events callbacks

    /// <summary>
    /// Ends the "Connecting to the server" loading promise and moves on to version checking and
    /// login.
    /// </summary>
    void Connected() {
        FinishPromise();
        GoToStateConnectedToMaster();
    }

    void Disconnected() {
		Debug.LogError("Disconnect");
        GoToStateDisconnectedFromMaster();
    }

    #endregion

    #region States

    /// <summary>
    /// Used by Awake, by the Go Online button and by the Retry option of the connect-failure
    /// dialog, so each of them restarts from a fresh connect.
    /// </summary>
    private void GoToStateInitial() {
        clientState = ClientState.Initial;
        GoToStateConnectingToMaster();
    }

    /// <summary>
    /// Stops and clears the current timeout coroutine. Calling it with none running does nothing.
    /// </summary>
    private void StopBackgroundEnumerator() {
        if (backgroundEnumerator != null) {
            StopCoroutine(backgroundEnumerator);
            backgroundEnumerator = null;
        }
    }

    private void GoToStateConnectingToMaster() {
        clientState = ClientState.ConnectingToMaster;

        // The promise is kept so that Connected, or a timeout, can finish it.
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Connecting to the server");

        // The timeout callback moves to FailedToConnectToMaster with "Timed out". The other lambda
        // receives the elapsed time from the waiting routine, calls Connect again and logs the
        // address with that time.
        backgroundEnumerator = CoroutineUtils.StartWaiting(ConnectToMasterTimeout, () => GoToStateFailedToConnectToMaster("Timed out"), 1f,
        (time) => {
            Msf.Connection.Connect(ServerIp, ServerPort);
            Logger.Info(string.Format("\"{0}:{1}\" {2}s", ServerIp, ServerPort, time));
        }, true
        );
        StartCoroutine(backgroundEnumerator);

        // Starts an attempt at once, independent of when the waiting routine first calls its
        // callback.
        Msf.Connection.Connect(ServerIp, ServerPort);
    }

    /// <summary>
    /// Reached from the Disconnected event and from GoToStateDisconnectedFromGameServer when the
    /// master connection is also gone. The dialog is skipped when the player chose offline or the
    /// first connect already failed, and the state ends as DisconnectedFromMaster in every case.
    /// </summary>
    public void GoToStateDisconnectedFromMaster() {
        StopBackgroundEnumerator();

        Logger.Info("Disconnected from server " + clientState);

        if (clientState != ClientState.Offline && clientState != ClientState.FailedToConnectToMaster) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateErrorWithCallback("Disconnected from server", "Connect", GoToStateConnectingToMaster, "Play offline", GoToStateOffline));
        }

        clientState = ClientState.DisconnectedFromMaster;
    }

    /// <summary>
    /// Called by the master-connect timeout. Retry goes back through Initial and so reconnects;
    /// "Play offline" enters the offline state.
    /// </summary>
    private void GoToStateFailedToConnectToMaster(string error) {
        clientState = ClientState.FailedToConnectToMaster;
        FinishPromise();

        Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
           DialogBoxData.CreateErrorWithCallback("Can't connect to server", "Retry", GoToStateInitial, "Play offline", GoToStateOffline));

        Logger.Error("Failed to connect to master server " + error);
    }

    /// <summary>
    /// Ends the connect timeout and goes straight on to the GPS step after the version check.
    /// </summary>
    private void GoToStateConnectedToMaster() {
        StopBackgroundEnumerator();

        clientState = ClientState.ConnectedToMaster;

        Logger.Info(string.Format("Connected at \"{0}:{1}\"", ServerIp, ServerPort));


        VersionChecker.Check();

        GoToStateLoggingInGPS();
    }

    private void OnBecomeOffline() {
        Logger.Info("OnBecomeOffline");
    }
    #region Login

    /// <summary>
    /// Drops the master connection when a logout happens while still connected.
    /// </summary>
    public void OnLoggedOut() {
        Logger.Info("Logged out");
        if (Msf.Connection != null && Msf.Connection.IsConnected) {
            Msf.Connection.Disconnect();
        }
    }

    /// <summary>
    /// Needs a non-empty username. An empty one shows the dialog and returns before any timeout or
    /// promise is started, leaving the state at LoggingIn.
    /// </summary>
    public void LoginOnServer(string username) {
        clientState = ClientState.LoggingIn;

        if (username.Length < 1) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateErrorWithCallback("You must be logged in <color=#E8E8E8FF>Google Play Games</color>", "Play offline", GoToStateOffline,
                "Google play games",
                () =>
                {
                    OnEnableMainPanel.skript.PresmerujNaGoolePlayGames();
                    GoToStateLoggingIn();
                }, true, "Retry", GoToStateLoggingIn));
            return;
        }

        // If no LoggedIn event arrives within LoginTimeout (5 s by default),
        // GoToStateFailedToLogIn shows the retry dialog.
        backgroundEnumerator = CoroutineUtils.StartWaiting(LoginTimeout, () => GoToStateFailedToLogIn("Login on server failed"));
        StartCoroutine(backgroundEnumerator);

        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Logging in...");

        // This callback only handles failure, which it treats as no account info together with an
        // error. A successful login is finished by OnLoggedIn through the Auth LoggedIn event.
        Msf.Client.Auth.LogIn(username, (accountInfo, error) =>
        {
            if (accountInfo == null && error != null)
            {
                StopBackgroundEnumerator();
                FinishPromise();
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateErrorWithCallback(error, "Retry", GoToStateLoggingIn, "Play offline", GoToStateOffline));
                Logs.Error(error);
            }


        });
    }

    /// <summary>
    /// A retry from any login dialog always restarts at the GPS step, not at the server login.
    /// </summary>
    private void GoToStateLoggingIn() {
        Logger.Info("Logging in");
        GoToStateLoggingInGPS();
    }

    /// <summary>
    /// Ignores the LoggedIn event unless a server login is pending, so a stray event cannot push
    /// the state into LoggedIn.
    /// </summary>
    public void OnLoggedIn() {
        if (clientState != ClientState.LoggingIn) {
            Logger.Error("OnLoggedIn when state is: " + clientState);
            return;
        }

        {
            Logger.Info("Logged in");
            FinishPromise();
            StopBackgroundEnumerator();
            ClientFriendsController.singleton.ChangeMyStatus(FriendStatus.Online);

            // Passes ReklamySkript.uzivatelskeMeno, not the account's username, to be stored and
            // logged.
            GoToStateLoggedIn(ReklamySkript.uzivatelskeMeno);
        }

    }

    /// <summary>
    /// Second step of the login chain. It only acts in LoggingInGPS, clears that step's timeout and
    /// promise, and starts the server login with ReklamySkript.uzivatelskeMeno.
    /// </summary>
    public void OnLoggedInGPS() {
        if (clientState != ClientState.LoggingInGPS) {
            Logger.Error("OnLoggedInGPS when state is: " + clientState);
            return;
        }

        Logger.Info("Logged in GPS");
        FinishPromise();
        StopBackgroundEnumerator();

        LoginOnServer(ReklamySkript.uzivatelskeMeno);
    }

    /// <summary>
    /// The timeout is LoginTimeout + 4 seconds, which is 9 s with the default 5. When
    /// ReklamySkript.aktivovane is already true, the step completes immediately through
    /// OnLoggedInGPS; otherwise AktivujSluzby is called and the state waits for OnLoggedInGPS or
    /// the timeout.
    /// </summary>
    public void GoToStateLoggingInGPS() {
        clientState = ClientState.LoggingInGPS;


        backgroundEnumerator = CoroutineUtils.StartWaiting(LoginTimeout + 4, () => GoToStateFailedToLogInGPS("Login on Google Play Games failed"));
        StartCoroutine(backgroundEnumerator);

        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Logging in Google Play Games");

        if (!ReklamySkript.aktivovane)
        {
            ReklamySkript.instance.AktivujSluzby();
        }
        else
        {
            OnLoggedInGPS();
        }
    }

    /// <summary>
    /// Saves the username to PlayerPrefs, which GetUsername reads back for offline play. It
    /// registers the matchmaking and rating handlers, loads the stored stats and ends in
    /// BetweenGames.
    /// </summary>
    private void GoToStateLoggedIn(string username) {
        clientState = ClientState.LoggedIn;

        StopBackgroundEnumerator();
        FinishPromise();
        goOnlineButton.gameObject.SetActive(false);
        SetOnlineButtonsInteractable(true);

        PlayerPrefs.SetString(PlayerPrefsConstants.USERNAME, username);

        Logger.Info(string.Format("Logged in: {0}", username));
        LobbyInfo.SetPreferences();
        Msf.Client.Connection.SetHandler((short)MatchmakingMessages.NotifyGameServerDetails, OnGameServerMatchDetails);
        Msf.Client.Connection.SetHandler(MsgOperationCode.ELO_RATING_UPDATE, OnEloRatingUpdated);

        // Each of the five account properties must hold an integer string. int.Parse throws
        // otherwise, and the state would then not reach BetweenGames.
        var dict = Msf.Client.Auth.AccountInfo.Properties;
        statsManager.SetPlayerStats(
            int.Parse(dict[EloDbMySQL.TOTAL_GAMES]),
            int.Parse(dict[EloDbMySQL.WON_GAMES]),
            int.Parse(dict[EloDbMySQL.ELO1]),
            int.Parse(dict[EloDbMySQL.ELO9]),
            int.Parse(dict[EloDbMySQL.ELO18]));

		GoToStateBetweenGames();
    }

    public void SetOnlineButtonsInteractable(Boolean interactable) {
        foreach(var button in onlineButtons) {
            button.interactable = interactable;
        }
	}

    /// <summary>
    /// Ignores packets addressed to another username. Otherwise it writes the new values back into
    /// the account properties as strings, so a later read through AccountInfo matches what the
    /// stats manager shows.
    /// </summary>
    private void OnEloRatingUpdated(IIncommingMessage message) {
        var packet = message.Deserialize(new EloRatingPacket());

        if (packet.Username != Msf.Client.Auth.AccountInfo.Username) {
            Logger.Error("WTF, this packet is not for me, but for: " + packet.Username);
            return;
        }

        Logger.Info("Elo rating update: "+packet);

        var dict = Msf.Client.Auth.AccountInfo.Properties;

        dict[EloDbMySQL.ELO1] = packet.Elo1.ToString();
        dict[EloDbMySQL.ELO9] = packet.Elo9.ToString();
        dict[EloDbMySQL.ELO18] = packet.Elo18.ToString();
        dict[EloDbMySQL.TOTAL_GAMES] = packet.TotalGames.ToString();
        dict[EloDbMySQL.WON_GAMES] = packet.WonGames.ToString();


        statsManager.SetPlayerStats(
            packet.TotalGames,
            packet.WonGames,
            packet.Elo1,
            packet.Elo9,
            packet.Elo18);
    }

    #endregion

    #region Lobby assigned logic
    /// <summary>
    /// Registered on the master connection after login. It is the route by which matchmaking
    /// assigns a game server.
    /// </summary>
    private void OnGameServerMatchDetails(IIncommingMessage message) {
        // Deserialize packet that we've got from master server
        var packet = message.Deserialize(new GameServerMatchDetailsPacket());
        GoToStateAssignedGame(packet);
    }


    /// <summary>
    /// Marks the match as found and locks the cancel button. Only Duel and Challenge matches move
    /// on to connecting; any other type stays in AssignedGame with its timeout already stopped.
    /// </summary>
    private void GoToStateAssignedGame(GameServerMatchDetailsPacket details) {
        StopBackgroundEnumerator();

        var str = string.Format(@"Game Server Details  SpawnId {0}  SpawnCode {1}  MachineId {2}  AssignedPort {3}  GameSecondaryPort {4}",
        details.SpawnId, details.SpawnCode, details.MachineId, details.AssignedPort, details.GamePort);

        Logger.Info(str);
        SetWaitingTime("Match found");
        cancelButton.interactable = false;
        clientState = ClientState.AssignedGame;

        if (details.Type == MatchType.Duel || details.Type == MatchType.Challenge) {
            GoToStateConnectingToGameServer(details);
        }
    }
    #endregion

    private void GoToStateFailedToLogIn(string loginError) {
        clientState = ClientState.FailedToLogIn;

        FinishPromise();

        StopBackgroundEnumerator();

        Logger.Error("Failed to log in");

        Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
            DialogBoxData.CreateErrorWithCallback(loginError, "Try again", GoToStateLoggingIn, "Play offline", GoToStateOffline));
    }

    private void GoToStateFailedToLogInGPS(string loginError) {
        clientState = ClientState.FailedToLogIn;

        FinishPromise();

        StopBackgroundEnumerator();

        Logger.Error("Failed to log in GPS");

        Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
            DialogBoxData.CreateErrorWithCallback(loginError + ".\nCheck if <color=#E8E8E8FF>Google Play Games</color> is installed.", "Play offline", GoToStateOffline, "Google play games",
                () =>
                {
                    OnEnableMainPanel.skript.PresmerujNaGoolePlayGames();
                    GoToStateLoggingIn();
                }, true, "Retry", GoToStateLoggingIn));
    }

    /// <summary>
    /// Common resting state after login, after a game and after leaving the queue. It clears any
    /// timeout, re-enables the play panels button and hides the queue panel.
    /// </summary>
    private void GoToStateBetweenGames() {
        StopBackgroundEnumerator();

        clientState = ClientState.BetweenGames;

        PlayPanelsButton.interactable = true;
        ResetQueuePanel();
        Logger.Info("Between games");
    }

    private void ResetQueuePanel() {
        MenuPanelManager.singleton.HideQueuePanel();
    }

    /// <summary>
    /// Sends the start request tagged with the selected queue type. The queue panel is only shown
    /// once the server answers with success.
    /// </summary>
    private void GoToStateRequestedGame() {
        StopBackgroundEnumerator();

        Logger.Info("Requested game");
        clientState = ClientState.RequestedGame;

        var message = MessageHelper.Create((short)MatchmakingMessages.RequestStartGame, QueueTypeToggles.type.ToString());
        Msf.Connection.Peer.SendMessage(message, (status, response) => {
            if (status != ResponseStatus.Success) {
                Logger.Error("Not success request game. ["+response+"]");
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Join queue failed"));
            } else {
                QueueEnter();
            }
        });


        // Waits up to RequestedGameTimeout (300 s by default) for OnGameServerMatchDetails. Each
        // tick writes the elapsed seconds into the queue text, and the timeout leads to
        // GoToStateFailedToGetGame.
        backgroundEnumerator = CoroutineUtils.StartWaiting(RequestedGameTimeout, () => GoToStateFailedToGetGame("Timed out"), 1f,
        (time) => {SetWaitingTime(time);
            Logger.Info("Waiting for game " + time);
        }, true);
        StartCoroutine(backgroundEnumerator);
    }

    /// <summary>
    /// On a successful reply it hides the queue UI and enters BetweenGames before running
    /// SuccessCallback. Callbacks therefore start from BetweenGames with no timeout running, and a
    /// null callback just returns to that state.
    /// </summary>
    private void GoToStateRequestedQueueLeave(Action SuccessCallback) {
        Logger.Info("Requested queue leave");
        clientState = ClientState.RequestedQueueLeave;

        var message = MessageHelper.Create((short)MatchmakingMessages.RequestLeaveQueue, QueueTypeToggles.type.ToString());
        Msf.Connection.Peer.SendMessage(message, (status, response) => {
            if (status != ResponseStatus.Success) {
                Logger.Error("Not success queue leave. [" + response + "]");
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Leave queue failed"));
            } else {
                QueueLeave();

                GoToStateBetweenGames();
                if (SuccessCallback != null) {
                    SetWaitingTime("Leaving");
                    SuccessCallback();
                }
            }
        });
    }

    void QueueEnter() {
        cancelButton.interactable = true;

        MenuPanelManager.singleton.HideDuelWindow();
        MenuPanelManager.singleton.ShowQueuePanel();
        MenuPanelManager.singleton.SwitchToMainPanel();
        PlayPanelsButton.interactable = false;
    }

    void QueueLeave()
    {
        MenuPanelManager.singleton.HideQueuePanel();
        PlayPanelsButton.interactable = true;
    }

    /// <summary>
    /// Tells the player how long the search lasted, then asks the server to take them off the
    /// queue.
    /// </summary>
    private void GoToStateFailedToGetGame(string message) {
        StopBackgroundEnumerator();
        clientState = ClientState.FailedToGetGame;
        Logger.Error("Failed to get game: " + message);
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
            DialogBoxData.CreateError("We could not find game for you in " + RequestedGameTimeout + " seconds"));

        GoToStateRequestedQueueLeave(() => GoToStateBetweenGames());
    }

    /// <summary>
    /// Connects to MachineId on AssignedPort. The socket's Connected event leads to
    /// GoToStateConnectedToGameServer; otherwise the timeout leads to
    /// GoToStateFailedToConnectToGameServer.
    /// </summary>
    private void GoToStateConnectingToGameServer(GameServerMatchDetailsPacket details) {
        clientState = ClientState.ConnectingToGameServer;
        SetupGameServerSocket();
        Logger.Info(string.Format("Connect to game server on {0}:{1}", details.MachineId, details.GamePort));
        FinishPromise();
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Connecting to game...");
        gameServerSocket.Connect(details.MachineId, details.AssignedPort);

        backgroundEnumerator = CoroutineUtils.StartWaiting(ConnectToGameServerTimeout, () => GoToStateFailedToConnectToGameServer(), 1f,
        (time) => {
            Logger.Info(string.Format("Connecting and waiting for game {0}s", time));
        }, true
        );
        StartCoroutine(backgroundEnumerator);

        // Copying the event to a local before the null check means handlers removed in between
        // cannot cause a null invocation.
        Action<GameServerMatchDetailsPacket> connectEvent = ConnectToGameServer;
        if (connectEvent != null) {
            connectEvent(details);
        }
    }

    /// <summary>
    /// Same steps for a room reached through a lobby, connecting to RoomIp on AssignedPort and
    /// raising ConnectToGameServerLobby, which loads the room's own scene.
    /// </summary>
    public void GoToStateConnectingToGameServer(RoomAccessPacket details) {
        clientState = ClientState.ConnectingToGameServer;

        SetupGameServerSocket();

        Logger.Info(string.Format("Connect to game server lobby on {0}:{1}", details.RoomIp, details.RoomPort));

        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Connecting to game...");

        gameServerSocket.Connect(details.RoomIp, details.AssignedPort);

        backgroundEnumerator = CoroutineUtils.StartWaiting(ConnectToGameServerTimeout, () => GoToStateFailedToConnectToGameServer(), 1f,
        (time) => {
            Logger.Info(string.Format("Connecting and waiting for game {0}s", time));
        }, true
        );
        StartCoroutine(backgroundEnumerator);

        var connectEvent = ConnectToGameServerLobby;
        if (connectEvent != null) {
            connectEvent(details);
        }
    }

    /// <summary>
    /// Unsubscribes before Disconnect so the socket's Disconnected event cannot run
    /// GoToStateDisconnectedFromGameServer, which reads gameServerSocket after this method has set
    /// it to null.
    /// </summary>
    private void GoToStateFailedToConnectToGameServer() {
        StopBackgroundEnumerator();
        FinishPromise();
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
            DialogBoxData.CreateError("Failed to connect to game server"));

        Logger.Error("Failed to connect to game server");
        clientState = ClientState.FailedToConnectToGameServer;
        if (gameServerSocket != null) {
            gameServerSocket.Connected -= GoToStateConnectedToGameServer;
            gameServerSocket.Disconnected -= GoToStateDisconnectedFromGameServer;
            gameServerSocket.Disconnect();
        }
        gameServerSocket = null;

        MenuPanelManager.singleton.ShowMenu();

        GoToStateBetweenGames();
    }

    /// <summary>
    /// Stops the connect timeout; the game itself begins when the server sends "Start Game".
    /// </summary>
    private void GoToStateConnectedToGameServer() {
        FinishPromise();
        StopBackgroundEnumerator();
        clientState = ClientState.ConnectedToGameServer;
        Logger.Info("Connected to game server");
    }

    private void GoToStateGameStarted() {
        clientState = ClientState.GameStarted;
        Logger.Info("Game started");
        if (GameStarted != null) {
            GameStarted();
        }
    }

    /// <summary>
    /// Reached from the game-server end packet or the "End Game" message. A training match keeps
    /// its socket. Otherwise the Disconnected handler is removed before disconnecting, so the
    /// teardown does not also run GoToStateDisconnectedFromGameServer.
    /// </summary>
    public void GoToStateGameEnded() {
        clientState = ClientState.GameEnded;
        Logger.Info("Game ended");
        gameEnded = true;

        Kamera3DMenu.singleton.GoToMainMenuPosition();

        if (RoundManager.singleton == null || RoundManager.singleton.matchType != MatchType.Training) {
            if (gameServerSocket != null) {
                gameServerSocket.Disconnected -= GoToStateDisconnectedFromGameServer;
                gameServerSocket.Disconnect();
                gameServerSocket = null;
            }
        }

        // Close game room / let it pending
        var lobby = Msf.Client.Lobbies.LastJoinedLobby;
        if (lobby != null && !lobby.HasLeft) {
            lobby.Leave();
        }

        // Raising GameEnded starts ChangeToMenuScene, and gameEnded makes the NewMenu load finish
        // the loading promise.
        if (GameEnded != null) {
            GameEnded();
        }

        ChangeStatus(FriendStatus.Online);

        GoToStateBetweenGames();
    }

    /// <summary>
    /// Runs only through the socket's Disconnected event, so gameServerSocket is still set here. A
    /// state other than GameEnded means the game was cut off early, which is only logged at debug
    /// level.
    /// </summary>
    private void GoToStateDisconnectedFromGameServer() {
        StopBackgroundEnumerator();

        if (clientState != ClientState.GameEnded) {
            Logger.Debug("aborted " + clientState);
        }

        clientState = ClientState.DisconnectedFromGameServer;
        Logger.Info("Disconnected from game server " + clientState);

        gameServerSocket.Connected -= GoToStateConnectedToGameServer;
        gameServerSocket.Disconnected -= GoToStateDisconnectedFromGameServer;
        gameServerSocket = null;
        UnetNetworkManager.sSingleton.DisconnectedFromGameServer();

        // If the master connection dropped as well, this falls through to the master-disconnect
        // dialog.
        if (!Msf.Connection.IsConnected) {
            GoToStateDisconnectedFromMaster();
        }
    }

    /// <summary>
    /// Replaces gameServerSocket with a new socket each call and wires its connect and disconnect
    /// events and the two game-server message handlers.
    /// </summary>
    private void SetupGameServerSocket() {
        Logger.Info("Setuping game server sockets WS: " + useWs);
        if(useWs)
            gameServerSocket = new ClientSocketWs();
        else
            gameServerSocket = new ClientSocketUnet();

        Logger.Info("Sockets created: " + gameServerSocket);

        gameServerSocket.Connected += GoToStateConnectedToGameServer;
        gameServerSocket.Disconnected += GoToStateDisconnectedFromGameServer;
        gameServerSocket.SetHandler(new PacketHandler(MsgOperationCode.GAME_SERVER_MESSAGE, HandleGameServerMessage));
		gameServerSocket.SetHandler(new PacketHandler(MsgOperationCode.GAME_SERVER_GAME_END, HandleGameEnd));
    }

	/// <summary>
	/// Shows the server's reason only for an unsuccessful end with a non-empty message, then ends
	/// the game in either case.
	/// </summary>
	private void HandleGameEnd (IIncommingMessage message) {
        var packet = message.Deserialize(new GameEndPacket());

        if (!packet.Success && !string.IsNullOrEmpty(packet.Message)) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Game closed: "+ packet.Message));
        }

        GoToStateGameEnded();
    }

    /// <summary>
    /// Only the exact texts "Start Game" and "End Game" change state; any other message is just
    /// logged.
    /// </summary>
    private void HandleGameServerMessage(IIncommingMessage msg) {
        var rawMessage = msg.ToString();
        Logger.Info("Message from game server: " + rawMessage);

        if (rawMessage.CompareTo("Start Game") == 0) {
            GoToStateGameStarted();
        } else if (rawMessage.CompareTo("End Game") == 0) {
            GoToStateGameEnded();
        }
    }

    /// <summary>
    /// Clears whatever holds the connection first: it leaves the queue, or a different lobby, and
    /// joins in that step's callback. Already being in the same lobby id joins directly.
    /// </summary>
    public void JoinLobby(int gameID, bool passwordNeeded) {

        // one connection can join one lobby at a time
        // if we are already in lobby, leave it
        // leave queue
        if (clientState == ClientState.RequestedGame) {
            GoToStateRequestedQueueLeave(() => {
                StopBackgroundEnumerator();
                JoinLobby(gameID);
            });
        }else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft && Msf.Client.Lobbies.LastJoinedLobby.Id != gameID) {
            Msf.Client.Lobbies.LastJoinedLobby.Leave(() => {
                StopBackgroundEnumerator();
                JoinLobby(gameID);
            });
        } else {
            JoinLobby(gameID);
        }
    }

    /// <summary>
    /// Uses its own local loading promise, separate from the shared promise field, and finishes it
    /// whatever the outcome. On failure the error is shown; on success the lobby panel, camera and
    /// player-list listener are set up.
    /// </summary>
    void JoinLobby(int gameID) {
        var loadingPromise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Joining lobby");
        Msf.Client.Lobbies.JoinLobby(gameID, (lobby, error) => {
            loadingPromise.Finish(null);
            if (lobby == null) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(error));
                Logger.Error("Lobby is null - "+error);
            } else {
                MenuPanelManager.singleton.SwitchToLobbyPanel();

                if(Kamera3DMenu.singleton != null)
                {
                    Kamera3DMenu.singleton.GoToLobbyPosition();
                }

                lobby.SetListener(LobbyPlayerList.singleton);
            }
        });
    }

	/// <summary>
	/// Unlike JoinLobby, this leaves any joined lobby regardless of its id before sending the
	/// challenge.
	/// </summary>
	public void SendChallengeRequest(ChallengePacket packet) {
        if (clientState == ClientState.RequestedGame) {
            GoToStateRequestedQueueLeave(() => {
                StopBackgroundEnumerator();
                MenuPanelManager.singleton.ShowMenu();
                SendChallenge(packet);
            });
        } else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft) {
            Msf.Client.Lobbies.LastJoinedLobby.Leave(() => {
                StopBackgroundEnumerator();
                MenuPanelManager.singleton.ShowMenu();
                SendChallenge(packet);
            });
        } else {
            SendChallenge(packet);
        }
    }

    /// <summary>
    /// Fills the map, start hole, hole count and random flag from the current menu selection before
    /// sending. On success it shows the waiting panel for the challenged user.
    /// </summary>
    void SendChallenge(ChallengePacket packet) {
        packet.HoleIndex = MapManager.singleton.startHole;
        packet.IsRandom = RandomToggle.random;
        packet.MapIndex = MapManager.singleton.currentlySelectedMap;
        packet.PocetJamiek = MapManager.singleton.pocetJamiek;

        var message = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) => {
            if (status != ResponseStatus.Success) {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong. Can't challenge friend, try again later"));
                Debug.LogError(this.GetType() + " | Problem with sending challenge request - " + response.AsString());
            } else {
                challengeWaitingPanel.Show(packet.UserTo);
            }
        });
    }

    /// <summary>
    /// Leaves the queue or any joined lobby first, then sends the acceptance.
    /// </summary>
    public void AcceptChallenge(ChallengePacket packet) {
        if (clientState == ClientState.RequestedGame) {
            GoToStateRequestedQueueLeave(() => {
                StopBackgroundEnumerator();
                StartChallenge(packet);
            });
        } else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft) {
            Msf.Client.Lobbies.LastJoinedLobby.Leave(() => {
                StopBackgroundEnumerator();
                StartChallenge(packet);
            });
        }else {
            StartChallenge(packet);
        }
    }

    /// <summary>
    /// On success it only shows the loading promise and starts the game-server timeout. The
    /// connection itself is opened elsewhere, and if nothing stops the timer within
    /// ConnectToGameServerTimeout (15 s by default), GoToStateFailedToConnectToGameServer runs.
    /// </summary>
    void StartChallenge(ChallengePacket packet) {
        var message = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) => {
            if (status != ResponseStatus.Success) {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Logger.Error(response.AsString());
            } else {
                StartLoadingPromise("Challenge accepted!\nPreparing server...");

                StartConnectToGameServerTimeout();
            }
        });
    }

    /// <summary>
    /// Stops any previous timeout first, so only this wait is tracked in backgroundEnumerator.
    /// </summary>
    public void StartConnectToGameServerTimeout() {
        StopBackgroundEnumerator();
        backgroundEnumerator = CoroutineUtils.StartWaiting(ConnectToGameServerTimeout, () => GoToStateFailedToConnectToGameServer(), 1f,
        (time) =>{
            Logger.Info(string.Format("Connecting and waiting for game {0}s", time));
        }, true
        );
        StartCoroutine(backgroundEnumerator);
    }

    public void DeclineChallenge( ChallengePacket packet) {
        var message = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE_DECLINE, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) => {
            if (status != ResponseStatus.Success) {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Logger.Error(response.AsString());
            }
        });
    }

    /// <summary>
    /// Finishes the current promise before replacing it, so only one loading display is tracked.
    /// </summary>
    public void StartLoadingPromise(String text) {
        FinishPromise();
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, text);
    }

    /// <summary>
    /// Does nothing without account info, so offline and pre-login calls are ignored. The local
    /// friend status is updated on success, and also on a failure whose response is null.
    /// </summary>
    public void ChangeStatus(FriendStatus status) {
        if (Msf.Client.Auth.AccountInfo == null) {
            return;
        }

        var userPacket = new UserPacket();
        userPacket.Username = Msf.Client.Auth.AccountInfo.Username;
        userPacket.Status = status;

        var message = Msf.Create.Message(MsgOperationCode.FRIENDS_CHANGE_STATUS, userPacket);
        Msf.Client.Connection.SendMessage(message, (responseStatus, response) => {
            if (responseStatus != ResponseStatus.Success && response != null) {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.ToString()));
                Logger.Error(response.AsString());
            } else {
                ClientFriendsController.singleton.ChangeMyStatus(status);
            }
        });
    }

    private void GoToStateStop() {
        clientState = ClientState.Stop;
        Logger.Info("STOP!!!");
    }

    /// <summary>
    /// Sets Offline before disconnecting. If the disconnect raises the Disconnected event,
    /// GoToStateDisconnectedFromMaster then sees Offline and shows no reconnect dialog.
    /// </summary>
    public void GoToStateOffline() {
        clientState = ClientState.Offline;
        Logger.Info("OFFLINE");

        SetOnlineButtonsInteractable(false);
        Kamera3DMenu.singleton.GoToMainMenuPosition();
        // Uses the name saved at the last successful login, or "Player" when none was saved.
        ReklamySkript.uzivatelskeMeno = GetUsername();

        // Cut off connection if we are still connected
        if (Msf.Connection != null) {
			ClientFriendsController.singleton.ChangeMyStatus(FriendStatus.Offline);
			if(Msf.Client.Auth.AccountInfo != null) {
				Msf.Client.Auth.LogOut();
            }
            Msf.Connection.Disconnect();
        }

        StopBackgroundEnumerator();
        FinishPromise();
        goOnlineButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the username stored by GoToStateLoggedIn, or "Player" when none has been stored.
    /// </summary>
    public string GetUsername() {
        return PlayerPrefs.GetString(PlayerPrefsConstants.USERNAME, "Player");
    }

    /// <summary>
    /// Formats the float with its default ToString, so 12 shows "12 sec" and 12.5 shows "12.5 sec".
    /// </summary>
    void SetWaitingTime(float time) {
        queueWaitingText.text = time + " sec";
    }

    void SetWaitingTime(string text) {
        queueWaitingText.text = text;
    }

    #region Button logic

    /// <summary>
    /// Joining the queue is allowed only from BetweenGames. Offline gets its own message; every
    /// other state shows a generic error.
    /// </summary>
    public void OnPlayClick() {
        if (clientState == ClientState.Offline) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateError("You have to go online in order to play!"));
        } else {
            Logger.Info("Click on play button");
            if (clientState == ClientState.BetweenGames) {
                SetWaitingTime(0f);
                GoToStateRequestedGame();
            } else {
                Logger.Warn("Clicked on play, but state is " + clientState + " i dont know what to do");
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateError("Something went wrong, try again"));
            }
        }

    }



    /// <summary>
    /// Stops the queue timeout before asking to leave. The null callback means the text does not
    /// change to "Leaving".
    /// </summary>
    public void OnLeaveQueueClick() {
        if (clientState == ClientState.Offline) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateError("You have to go online in order to leave queue!"));
        } else {
            StopBackgroundEnumerator();
            Logger.Info("Click on leave button");
            GoToStateRequestedQueueLeave(null);
        }
    }
    
	/// <summary>
	/// Acts only while queued; in any other state the click does nothing.
	/// </summary>
	public void OnBackButtonDuelClick() {
        if (clientState == ClientState.RequestedGame) {
            StopBackgroundEnumerator();
            GoToStateRequestedQueueLeave(() => {
                QueueLeave();
            });
        }
    }

    public void TrainingEndButtonClick() {
        Logger.Info("Training end button click");
        UnetNetworkManager.sSingleton.OnDisconnectHostClick();
    }

    public void GameEndButtonClick() {
        Logger.Info("Game end button click");
        UnetNetworkManager.sSingleton.OnDisconnectClientClick();
    }

    /// <summary>
    /// Leaves the queue or a joined lobby and quits in the reply's callback, so the server gets the
    /// leave before the application exits.
    /// </summary>
    public void OnQuitApplicationClick() {
        if (clientState == ClientState.RequestedGame) {
            GoToStateRequestedQueueLeave(()=> {
                StopBackgroundEnumerator();
                Quit();
            });
        } else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft) {
            Msf.Client.Lobbies.LastJoinedLobby.Leave(()=>{
                StopBackgroundEnumerator();
                Quit();
            });
        } else {
            Quit();
        }
    }

    void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Reports Away when focus is lost and restores the friend controller's oldStatus when it
    /// returns. Both go through ChangeStatus, which ignores them without an account.
    /// </summary>
    private void OnApplicationFocus(bool focus) {
        if (focus) {
            ChangeStatus(ClientFriendsController.singleton.oldStatus);
        } else {
            ChangeStatus(FriendStatus.Away);
        }
    }
    #endregion

    #endregion
	#region State handlers

    /// <summary>
    /// The numbers in the comments match the implicit enum values, which follow declaration order,
    /// so inserting or reordering members changes them.
    /// </summary>
    public enum ClientState {
        Initial,                         //0
        ConnectingToMaster,              //1
        ConnectedToMaster,               //2
        FailedToConnectToMaster,         //3
        LoggingIn,                       //4
        LoggingInGPS,                       //5
        LoggedIn,                        //6
        FailedToLogIn,                   //7
        BetweenGames,                    //8
        RequestedGame,                   //9
        AssignedGame,                    //10
        FailedToGetGame,                 //11
        ConnectingToGameServer,          //12
        ConnectedToGameServer,           //13
        FailedToConnectToGameServer,     //14
        GameStarted,                     //15
        GameEnded,                       //16
        DisconnectedFromGameServer,      //17
        DisconnectedFromMaster,          //18
        Stop,                            //19
        RequestedQueueLeave,              //20
        Offline,                         //21
    }
    #endregion
}
