/*
 * The spawned game server's link to the master server, a state machine over GameServerState in the
 * style of MSFClientController. It reads its match from the spawn arguments, connects to the
 * master, registers (NotifyGameServerDetails, or a room for a lobby game), serves the clients'
 * socket on the assigned port, starts the RoundManager when all players are in, and on game end
 * tells the clients and the master and stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Barebones.Logging;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;

public class GameServer : MonoBehaviour
{
    public LogLevel LogLevel = LogLevel.Info;
    /// <summary>
    /// The logger is created along with the component at its own level. Start then replaces that
    /// level with the LogLevel field, so changing LogLevel later has no effect on it.
    /// </summary>
    public BmLogger Logger = Msf.Create.Logger(typeof(GameServer).Name);

    public UnetNetworkManager unetNetworkManager;
    public float ConnectToMasterTimeout = 10f;
    /// <summary>
    /// Counted in seconds, summed from frame times in WaitForClients. Once exceeded, the game ends
    /// unsuccessfully.
    /// </summary>
    public float WaitForClientsTimeout = 60f;

    public GameServerState gameServerState;
    public MatchType matchType;
    public QueueType queueType;

    public event Action<GameServerMatchDetailsPacket> Registered;
    public event Action GameStarted;
    public event Action GameEnded;

    /// <summary>
    /// Built in GoToState_Registering. Its SpawnId is sent back to the master in the completion
    /// message at game end.
    /// </summary>
    private GameServerMatchDetailsPacket details;
    private IServerSocket clientsSocket;
    /// <summary>
    /// These are the peers connected to the clients' socket. Their count is one condition for
    /// starting, and the list is who gets the start and end messages.
    /// </summary>
    private readonly List<IPeer> clients = new List<IPeer>();
    private IEnumerator backgroundEnumerator;
    /// <summary>
    /// Read from the spawn arguments in Start and copied onto the RoundManager when waiting for
    /// clients begins.
    /// </summary>
    private int level, startHole, pocetJamiek, userCount;
    private bool isRandom;

    void Start()
    {
        Logger.LogLevel = LogLevel;
        var type = Arg(CustomSpawner.TYPE, "Duel");
        // "Classic" becomes a lobby game. Any other value must be a MatchType name, so the default
        // "Duel" parses directly.
        matchType = type == "Classic" ? MatchType.Lobby : (MatchType)Enum.Parse(typeof(MatchType), type);
        // The queue arrives as its number, so "1" gives NineHoles.
        queueType = (QueueType)int.Parse(Arg(CustomSpawner.QUEUE_TYPE, "0"));
        level = int.Parse(Arg(CustomSpawner.LEVEL, "0"));
        startHole = int.Parse(Arg(CustomSpawner.STARTHOLE, "1"));
        pocetJamiek = int.Parse(Arg(CustomSpawner.POCET_JAMIEK, "1"));
        isRandom = bool.Parse(Arg(CustomSpawner.IS_RANDOM, "false"));
        // How many players and client connections WaitForClients needs before the game starts.
        userCount = int.Parse(Arg("UserCount", "2"));
        GoToState_ConnectingToMaster();
    }

    string Arg(string key, string defaultValue)
    {
        return Msf.Args.ExtractValue(key, defaultValue);
    }

    void StopBackgroundEnumerator()
    {
        // Clearing the field after stopping makes later calls do nothing.
        if (backgroundEnumerator != null)
        {
            StopCoroutine(backgroundEnumerator);
            backgroundEnumerator = null;
        }
    }

    void GoToState_ConnectingToMaster()
    {
        gameServerState = GameServerState.ConnectingToMaster;
        // The handlers are attached before Connect, so they are in place whenever the connection's
        // events come. Disconnected stays subscribed for the whole run.
        Msf.Connection.Connected += GoToState_ConnectedToMaster;
        Msf.Connection.Disconnected += GoToState_DisconnectedFromMaster;
        // If the connection is not made within ConnectToMasterTimeout seconds, the server stops. A
        // successful connection stops this coroutine first.
        backgroundEnumerator = CoroutineUtils.StartWaiting(ConnectToMasterTimeout, GoToState_FailedToConnectToMaster);
        StartCoroutine(backgroundEnumerator);
        Msf.Connection.Connect(Msf.Args.MasterIp, Msf.Args.MasterPort);
    }

    void GoToState_FailedToConnectToMaster()
    {
        gameServerState = GameServerState.FailedToConnectToMaster;
        Logger.Error("Failed to connect to master server");
        GoToState_Stop();
    }

    void GoToState_ConnectedToMaster()
    {
        StopBackgroundEnumerator();
        gameServerState = GameServerState.ConnectedToMaster;
        Logger.Info("Connected to master server");
        GoToState_Registering();
    }

    void GoToState_Registering()
    {
        gameServerState = GameServerState.Registering;
        details = new GameServerMatchDetailsPacket
        {
            SpawnId = Msf.Args.SpawnId,
            MachineId = Msf.Args.MachineIp,
            AssignedPort = Msf.Args.AssignedPort,
            SpawnCode = Msf.Args.SpawnCode,
            GamePort = Msf.Args.GamePort,
            Type = matchType,
            QueueType = queueType
        };
        // Both sockets listen before the master tells the clients where to connect.
        clientsSocket = new ServerSocketTcp();
        clientsSocket.PeerConnected += peer => clients.Add(peer);
        clientsSocket.PeerDisconnected += peer => clients.Remove(peer);
        clientsSocket.Listen(details.AssignedPort);
        // Handlers see the packet while GamePort still holds the spawn argument. The next line
        // overwrites it with the network manager's port, which is what the master or the room is
        // told.
        if (Registered != null)
            Registered(details);
        details.GamePort = unetNetworkManager.networkPort;
        // A lobby game registers a room at this address and port and moves on only in the
        // callback. Other games tell the matchmaker and count as registered without waiting for a
        // reply.
        if (matchType == MatchType.Lobby)
        {
            var options = new RoomOptions { RoomIp = details.MachineId, RoomPort = details.GamePort };
            Msf.Server.Rooms.RegisterRoom(options, (controller, error) =>
            {
                if (controller == null)
                    GoToState_FailedToRegister(error);
                else
                    GoToState_Registered();
            });
            return;
        }
        Msf.Connection.SendMessage(Msf.Create.Message((short)MatchmakingMessages.NotifyGameServerDetails, details));
        GoToState_Registered();
    }

    void GoToState_FailedToRegister(string error)
    {
        gameServerState = GameServerState.FailedToRegister;
        Logger.Error("Failed to register: " + error);
        GoToState_Stop();
    }

    void GoToState_Registered()
    {
        gameServerState = GameServerState.Registered;
        Logger.Info("Registered, clients' socket on " + details.AssignedPort + ", game on " + details.GamePort);
        GoToState_WaitingForClients();
    }

    void GoToState_WaitingForClients()
    {
        gameServerState = GameServerState.WaitingForClients;
        // The scene is named from the level and the first hole: level 2 starting at hole 5 loads
        // "Level2_Hole5".
        unetNetworkManager.ServerChangeScene("Level" + level + "_Hole" + startHole);
        // The lines after this read RoundManager.singleton at once, so the prefab must set it
        // while being instantiated.
        Instantiate(unetNetworkManager.roundManagerPrefab);
        RoundManager.singleton.gameServer = this;
        RoundManager.singleton.level = level;
        RoundManager.singleton.startHole = startHole;
        RoundManager.singleton.pocetJamiek = pocetJamiek;
        RoundManager.singleton.isRandomObjects = isRandom;
        StartCoroutine(WaitForClients());
    }

    IEnumerator WaitForClients()
    {
        float waited = 0;
        // Checked once a frame until the RoundManager holds userCount players and as many peers
        // are on the clients' socket. The players list may still be null early on.
        while (RoundManager.singleton.players == null || RoundManager.singleton.players.Count < userCount || clients.Count < userCount)
        {
            // Only frame time spent here counts. Past the limit, the game ends as failed with an
            // empty winner, and the server stops after the end sequence.
            if (waited > WaitForClientsTimeout)
            {
                GoToState_GameEnded(false, string.Empty, "Players did not connect");
                yield break;
            }
            waited += Time.deltaTime;
            yield return null;
        }
        GoToState_GameStarted();
    }

    void GoToState_GameStarted()
    {
        gameServerState = GameServerState.GameStarted;
        Logger.Info("Game started");
        // Clients get the start message before the RoundManager starts the round.
        foreach (var peer in clients)
            peer.SendMessage(MessageHelper.Create(MsgOperationCode.GAME_SERVER_MESSAGE, "Start Game"));
        RoundManager.singleton.StartGame(matchType);
        if (GameStarted != null)
            GameStarted();
    }

    public void GoToState_GameEnded(bool success, string winner, string message)
    {
        // Only the first end counts. Later calls, or calls after the server stopped, return at
        // once, so the results and the completion are sent only once.
        if (gameServerState == GameServerState.GameEnded || gameServerState == GameServerState.Stop)
            return;
        gameServerState = GameServerState.GameEnded;
        Logger.Info("Game ended, success: " + success + ", winner: " + winner + ", message: " + message);
        var endPacket = new GameEndPacket { Success = success, Winner = winner, Message = message };
        // The players' results (RpcGameCompleted) left this frame on the game's connection, which keeps no order with
        // this socket: a moment for them to arrive before the players are sent to the menu and the host stops.
        StartCoroutine(CoroutineUtils.StartWaiting(1f, () =>
        {
            foreach (var peer in clients)
                peer.SendMessage(MessageHelper.Create(MsgOperationCode.GAME_SERVER_GAME_END, endPacket));
            // The master hears of the result only while still connected. The SpawnId lets it tell
            // which spawned match ended.
            if (Msf.Connection.IsConnected)
            {
                var completion = new GameServerMatchCompletionPacket { SpawnId = details.SpawnId, Success = success, Winner = winner };
                Msf.Connection.SendMessage(Msf.Create.Message((short)MatchmakingMessages.NotifyOfGameCompletion, completion));
            }
            if (GameEnded != null)
                GameEnded();
        }));
        // A moment more for the messages to leave before the process quits.
        StartCoroutine(CoroutineUtils.StartWaiting(2f, GoToState_Stop));
    }

    void GoToState_DisconnectedFromMaster()
    {
        // Losing the master after the game ended is part of shutting down and is ignored. Before
        // that, it stops the server.
        if (gameServerState == GameServerState.GameEnded || gameServerState == GameServerState.Stop)
            return;
        gameServerState = GameServerState.DisconnectedFromMaster;
        Logger.Error("Disconnected from master server");
        GoToState_Stop();
    }

    void GoToState_Stop()
    {
        gameServerState = GameServerState.Stop;
        Logger.Info("Stop");
        // In the host, quitting the application ends the process.
        Application.Quit();
    }
}
