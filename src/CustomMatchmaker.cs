/*
 * Pairs authenticated players into two-player golf matches from three Elo-sorted waiting queues
 * (one, nine and eighteen holes) and tracks each spawned game server until it reports completion.
 * Client requests add a player to a queue or remove one, and a coroutine polls the queues. It
 * pairs the two adjacent players with the smallest Elo gap and asks the spawners module for a game
 * server, returning the pair to its queue if no spawn task is created. A pending Match is kept
 * under its spawn id until the spawned server registers with the matching spawn code; its
 * connection details are then sent to both players, and the completion message, accepted only from
 * that same server peer, updates Elo for duels and the game counters. Initialize must run first,
 * since it creates the queues, the match table and the message handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using Barebones.Logging;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Each of the three queue lists must stay sorted by ascending Elo, because lookup, insertion and
/// pairing all rely on that order; only AddPlayerTo inserts, and it preserves the order.
/// </summary>
public class CustomMatchmaker : ServerModuleBehaviour
{
    /// <summary>
    /// Copied onto Logger in Initialize, so changes to this field after initialization do not reach
    /// the logger.
    /// </summary>
    public LogLevel LogLevel = LogLevel.Info;
    public BmLogger Logger = Msf.Create.Logger(typeof (CustomMatchmaker).Name);

    // Number of players to form a match

    public int PlayersPerMatch = 1;

    /// <summary>
    /// Sources queried by HandleFindGames, filled in Initialize from whichever of RoomsModule and
    /// LobbiesModule the server has, and later by AddProvider; being a set, adding the same
    /// provider twice has no effect.
    /// </summary>
    protected HashSet<IGamesProvider> GameProviders;
    /// <summary>
    /// How often should Matchmaker try to form a match
    /// </summary>
    public float PollFrequency = 2f;

    /// <summary>
    /// Exclusive upper bound for the random level index of queued matches: a value of 3 yields
    /// level 0, 1 or 2.
    /// </summary>
    public int pocetEdicii;

    /// <summary>
    /// Receives finished duels to update ratings; if not assigned beforehand, Initialize looks one
    /// up in the scene.
    /// </summary>
    public EloRatingModule eloRatingModule;

    /// <summary>
    /// The maximum difference between players elo ratings so that they can play together.
    /// </summary>
    public int maxDiffBetweenPlayersElo=400;

    /// <summary>
    /// Waiting players per queue type in ascending Elo, with equal ratings kept in arrival order;
    /// each list also serves as its own lock object.
    /// </summary>
    protected List<MatchmakerPlayer> playersWaiting1;
    protected List<MatchmakerPlayer> playersWaiting9;
    protected List<MatchmakerPlayer> playersWaiting18;

    private IServer server;
    /// <summary>
    /// Matches keyed by spawn id, added when a spawn task is created and removed when the
    /// registered game server reports completion.
    /// </summary>
    private Dictionary<int, Match> matches;
    private SpawnersModule spawnersModule;

    private int gamesPlayed;
    private int gamesUnderway;
    private int gamesAborted;

    public event Action<int> WaitingPlayers1Changed;
    public event Action<int> WaitingPlayers9Changed;
    public event Action<int> WaitingPlayers18Changed;
    public event Action<int> GamesUnderwayChanged;
    public event Action<int> GamesPlayedChanged;
    public event Action<int> GamesAbortedChanged;

    /// <summary>
    /// Each counter setter raises its change event with the new value, so increments such as
    /// GamesPlayed++ notify listeners too.
    /// </summary>
    public int GamesPlayed
    {
        get { return gamesPlayed; }
        set
        {
            gamesPlayed = value;
            if (GamesPlayedChanged != null)
                GamesPlayedChanged(gamesPlayed);
        }
    }
    public int GamesUnderway
    {
        get { return gamesUnderway; }
        set
        {
            gamesUnderway = value;
            if (GamesUnderwayChanged != null)
                GamesUnderwayChanged(gamesUnderway);
        }
    }
    public int GamesAborted
    {
        get { return gamesAborted; }
        set
        {
            gamesAborted = value;
            if (GamesAbortedChanged != null)
                GamesAbortedChanged(gamesAborted);
        }
    }

    /// <summary>
    /// Both dependencies are optional, so the module can start with neither present; Initialize
    /// checks for each before adding it as a games provider.
    /// </summary>
    protected virtual void Awake()
    {
        AddOptionalDependency<RoomsModule>();
        AddOptionalDependency<LobbiesModule>();
    }

    /// <summary>
    /// Handlers for queueing, registration and completion are registered only after the queues and
    /// match table exist, and the polling coroutine starts last.
    /// </summary>
    public override void Initialize(IServer server)
    {
        base.Initialize(server);

        this.server = server;
        GameProviders = new HashSet<IGamesProvider>();

        // The null-coalescing keeps an already assigned module and searches the scene only when
        // the field is empty.
        eloRatingModule = eloRatingModule ?? FindObjectOfType<EloRatingModule>();

        // Try to find optional dependencies
        if (server.GetModule<RoomsModule>() != null)
            AddProvider(server.GetModule<RoomsModule>());

        if (server.GetModule<LobbiesModule>() != null)
            AddProvider(server.GetModule<LobbiesModule>());
        server.SetHandler(MsfOpCodes.FindGames, HandleFindGames);

        Logger.LogLevel = LogLevel;
        playersWaiting1 = new List<MatchmakerPlayer>();
        playersWaiting9 = new List<MatchmakerPlayer>();
        playersWaiting18 = new List<MatchmakerPlayer>();
        matches = new Dictionary<int, Match>();

        // Assigning through the properties rather than the fields lets listeners receive the
        // initial zero values.
        GamesPlayed = 0;
        GamesAborted = 0;
        GamesUnderway = 0;
        this.server.SetHandler((short)MatchmakingMessages.RequestStartGame, RequestStartGame);
        this.server.SetHandler((short)MatchmakingMessages.RequestLeaveQueue, RequestLeaveQueue);
        this.server.SetHandler((short)MatchmakingMessages.NotifyGameServerDetails, RegisterGameServerDetails);
        this.server.SetHandler((short)MatchmakingMessages.NotifyOfGameCompletion, GameServerMatchCompletion);
        this.server.SetHandler((short)MatchmakingMessages.RequestPlayersPerMatch, RequestPlayersPerMatch);
        spawnersModule = this.server.GetModule<SpawnersModule>();

        // The coroutine loops for as long as this behaviour runs; see MatchmakerCoroutine for its
        // timing.
        StartCoroutine(MatchmakerCoroutine());
    }

    /// <summary>
    /// Answers a client with the configured minimum queue length, wrapped in a message of the same
    /// op code.
    /// </summary>
    private void RequestPlayersPerMatch(IIncommingMessage message)
    {
        var msg = Msf.Create.Message((short) MatchmakingMessages.RequestPlayersPerMatch, PlayersPerMatch);

        message.Respond(msg, ResponseStatus.Success);
    }

    /// <summary>
    /// The sender must be the same peer that registered this spawn id in RegisterGameServerDetails;
    /// messages for an unknown spawn id or from any other peer are ignored without a reply.
    /// </summary>
    private void GameServerMatchCompletion(IIncommingMessage message)
    {
        GameServerMatchCompletionPacket packet = message.Deserialize(new GameServerMatchCompletionPacket());
        Logger.Info(String.Format("GameServerMatchCompletion {0} {1}", packet.SpawnId, packet.Success));
        if (matches.ContainsKey(packet.SpawnId) && matches[packet.SpawnId].GameServerPeer == message.Peer)
        {
            Match m = matches[packet.SpawnId];
            // Only matches whose server reported the duel type are passed to the Elo module,
            // together with the reported winner.
            if (m.Type == MatchType.Duel)
            {
                eloRatingModule.HandleEndOfDuel(m, packet.Winner);
            }

            matches.Remove(packet.SpawnId);
            if (packet.Success)
                GamesPlayed++;
            else
                GamesAborted++;
            // Decremented for both successful and aborted games, balancing the increment made when
            // the server registered.
            GamesUnderway--;
        }
    }

    /// <summary>
    /// Called by a spawned game server once it is running. The spawn code must equal the one stored
    /// when the spawn task was created and no peer may have registered yet, so each match is
    /// claimed once; the reported type and queue type overwrite the match's values before both
    /// players are told where to connect.
    /// </summary>
    private void RegisterGameServerDetails(IIncommingMessage message)
    {
        GameServerMatchDetailsPacket data = message.Deserialize(new GameServerMatchDetailsPacket());
        Logger.Info(String.Format("RegisterGameServerDetails  SpawnId: {0}  MachineId: {1}  AssignedPort: {2}  SpawnCode: {3}  GameSecondaryPort: {4}",
            data.SpawnId, data.MachineId, data.AssignedPort, data.SpawnCode, data.GamePort));
        if (matches.ContainsKey(data.SpawnId) && matches[data.SpawnId].GameServerPeer == null && matches[data.SpawnId].SpawnCode == data.SpawnCode)
        {
            Match m = matches[data.SpawnId];
            m.GameServerPeer = message.Peer;
            m.AssignedPort = data.AssignedPort;
            m.MachineId = data.MachineId;
            m.SpawnCode = data.SpawnCode;
            m.GamePort = data.GamePort;
            m.Type = data.Type;
            m.QueueType = data.QueueType;
            // Counted at registration rather than at spawn time, so GamesUnderway covers only
            // servers that actually reported in.
            GamesUnderway++;
            NotifyClientsAndStartMatch(m);
        }
        else
        {
            Logger.Error("RegisterGameServerDetails: could not find an unregistered match with spawnId = "+data.SpawnId+" and its spawn code");
        }
    }

    /// <summary>
    /// Queues the requesting player: the message body is the QueueType name, and the Elo for that
    /// queue is read from the account properties and must parse as an integer. A player already
    /// queued with the same username and Elo is not added again, yet still gets an Ok reply.
    /// </summary>
    private void RequestStartGame(IIncommingMessage message)
    {
        var peerId = message.Peer.Id;
        var peer = Server.GetPeer(peerId);

        if (peer == null)
        {
            message.Respond("Peer with a given ID is not in the game", ResponseStatus.Error);
            Logger.Error("Peer with a given ID is not in the game");
            return;
        }

        var user = peer.GetExtension<IUserExtension>();

        if (user == null)
        {
            message.Respond("Peer has not been authenticated", ResponseStatus.Failed);
            Logger.Error("Peer has not been authenticated");
            return;
        }

        // A string that names no QueueType member makes Enum.Parse throw instead of reaching the
        // else branch below.
        QueueType type = (QueueType) Enum.Parse(typeof (QueueType), message.AsString());

        if (type==QueueType.OneHole)
        {
            AddMatchmakerPlayer1(new MatchmakerPlayer(user.Username, message.Peer, Time.time,
            Int32.Parse(user.AccountData.Properties[EloDbMySQL.ELO1]), user.AccountData.Properties));
        }
        else if (type ==  QueueType.NineHoles)
        {
            AddMatchmakerPlayer9(new MatchmakerPlayer(user.Username, message.Peer, Time.time,
            Int32.Parse(user.AccountData.Properties[EloDbMySQL.ELO9]), user.AccountData.Properties));
        }
        else if (type == QueueType.EighteenHoles)
        {
            AddMatchmakerPlayer18(new MatchmakerPlayer(user.Username, message.Peer, Time.time,
            Int32.Parse(user.AccountData.Properties[EloDbMySQL.ELO18]), user.AccountData.Properties));
        }
        else
        {
            message.Respond("Queue type is invalid", ResponseStatus.Failed);
            Logger.Error("Queue type is invalid");
            return;
        }
        

        message.Respond("Ok", ResponseStatus.Success);
    }

    /// <summary>
    /// Starts a match between two users directly, bypassing the queues: both carry Elo -1, and the
    /// spawn options come from the challenge packet. If no spawn task is created, the challenge is
    /// dropped without a reply to either user.
    /// </summary>
    public void StartChallenge(ChallengePacket packet,IUserExtension userFrom,IUserExtension userTo)
    {
        List<MatchmakerPlayer> usersInMatch = new List<MatchmakerPlayer>();        
        usersInMatch.Add(new MatchmakerPlayer(userFrom.Username, userFrom.Peer, Time.time,
            -1, userFrom.AccountData.Properties));
        usersInMatch.Add(new MatchmakerPlayer(userTo.Username, userTo.Peer, Time.time,
            -1, userTo.AccountData.Properties));

        SpawnTask spawnTask = SpawnGameServer(packet);

        if (spawnTask == null)
        {
            Logger.Info("no gameservers available");
            return ;
        }

        Match m = new Match(spawnTask.SpawnId, usersInMatch) { SpawnCode = spawnTask.SpawnCode };
        matches.Add(m.SpawnId, m);
        // Reports the size of the match table, which counts still-spawning matches as well as
        // registered ones, unlike the GamesUnderway counter.
        if (GamesUnderwayChanged != null)
            GamesUnderwayChanged(matches.Count);

    }

    /// <summary>
    /// Removes the requester from the named queue. The lookup uses the Elo currently stored in the
    /// account properties, so the entry is found only if that value still equals the one used at
    /// queueing; a player who was not found still gets an Ok reply.
    /// </summary>
    private void RequestLeaveQueue(IIncommingMessage message)
    {
        var peerId = message.Peer.Id;
        var peer = Server.GetPeer(peerId);

        if (peer == null)
        {
            message.Respond("Peer with a given ID is not in the game", ResponseStatus.Error);
            return;
        }

        var user = peer.GetExtension<IUserExtension>();

        if (user == null)
        {
            message.Respond("Peer has not been authenticated", ResponseStatus.Failed);
            return;
        }
        QueueType type = (QueueType)Enum.Parse(typeof(QueueType), message.AsString());
        if (type==QueueType.OneHole)
        {
            RemoveMatchmakerPlayer1(user.Username,
        Int32.Parse(user.AccountData.Properties[EloDbMySQL.ELO1]));
        }
        else if(type==QueueType.NineHoles)
        {
            RemoveMatchmakerPlayer9(user.Username,
        Int32.Parse(user.AccountData.Properties[EloDbMySQL.ELO9]));
        }
        else if (type == QueueType.EighteenHoles)
        {
            RemoveMatchmakerPlayer18(user.Username,
        Int32.Parse(user.AccountData.Properties[EloDbMySQL.ELO18]));
        }        
        else
        {
            message.Respond("Queue type is invalid", ResponseStatus.Failed);
            Logger.Error("Queue type is invalid");
            return;
        }

        message.Respond("Ok", ResponseStatus.Success);
    }

    /// <summary>
    /// We want to do this all in a single thread
    /// Don't want to have to lock access to our data
    /// </summary>
    /// <returns></returns>
    protected IEnumerator MatchmakerCoroutine()
    {
        // The first wait uses the normal poll interval.
        float frequency = PollFrequency;
        while (true)
        {
            // After each wait the queues are tried in the order 1, 9, 18; the || short-circuits,
            // so at most one match forms per pass and a success in an earlier queue defers the
            // later ones to the next pass, which then comes after only 0.1 seconds. When no queue
            // forms a match, the wait returns to PollFrequency.
            yield return new WaitForSeconds(frequency);

            // Try to start the match, if match cannot be formed, take longer ride
            frequency = TryToStartAMatch1() || TryToStartAMatch9()||TryToStartAMatch18() ? 0.1f : PollFrequency;
        }
    }

    /// <summary>
    /// Because the list is sorted, the closest pair is always adjacent. With Elos 1000, 1150, 1180
    /// and 1600 the gaps are 150, 30 and 420, so 1150 and 1180 are chosen, and the pair is taken
    /// because 30 is below the default limit of 400.
    /// </summary>
    private bool TryToStartAMatch1()
    {
        // PlayersPerMatch only sets the minimum queue length; pairing always takes exactly two
        // players.
        if (playersWaiting1.Count < PlayersPerMatch)
        {
            return false;
        }

        Logger.Info("Matchmaker " + playersWaiting1.Count);
        List<MatchmakerPlayer> usersInMatch = new List<MatchmakerPlayer>();

        bool couldFindMatch = true;

        // Monitor locks are reentrant, so the RemoveMatchmakerPlayer1 calls inside this block can
        // take the same lock again on this thread.
        lock (playersWaiting1)
        {
            // Every path through the body ends in a break, so it runs once.
            while (true)
            {
                int minDiff = int.MaxValue;
                MatchmakerPlayer bestMmp1 = null;
                MatchmakerPlayer bestMmp2 = null;
                // Connection checks happen only for a pair whose gap beats the current best; a
                // disconnected player found there is removed and the scan goes on over the
                // shortened list.
                for (int i = 0; i < playersWaiting1.Count - 1; i++)
                {
                    int dif = playersWaiting1[i + 1].Elo - playersWaiting1[i].Elo;
                    if (dif < minDiff)
                    {
                        if (!playersWaiting1[i + 1].Peer.IsConnected)
                        {
                            playersWaiting1.RemoveAt(i + 1);
                            continue;
                        }
                        else if (!playersWaiting1[i].Peer.IsConnected)
                        {
                            playersWaiting1.RemoveAt(i);
                            continue;
                        }                       
                        bestMmp1 = playersWaiting1[i + 1];
                        bestMmp2 = playersWaiting1[i];                        
                        minDiff = dif;
                    }
                }
                // With fewer than two players the scan never runs and minDiff stays int.MaxValue,
                // so this also ends the attempt; a gap equal to the limit is rejected as well.
                if (minDiff >= maxDiffBetweenPlayersElo)
                {
                    couldFindMatch = false;
                    break;
                }
                // The pair leaves the queue before the spawn request, and StartMatch1 puts both
                // back if no spawn task is created.
                RemoveMatchmakerPlayer1(bestMmp1.Username, bestMmp1.Elo);
                RemoveMatchmakerPlayer1(bestMmp2.Username, bestMmp2.Elo);
                usersInMatch.Add(bestMmp1);
                usersInMatch.Add(bestMmp2);
                break;
            }
        }

        // True only when a pair was chosen and a spawn task created, which is what shortens the
        // next poll interval.
        return couldFindMatch && StartMatch1(usersInMatch); 
    }

    /// <summary>
    /// Same pairing as TryToStartAMatch1, applied to the nine-hole queue with its own remove and
    /// start methods.
    /// </summary>
    private bool TryToStartAMatch9()
    {
        if (playersWaiting9.Count < PlayersPerMatch)
        {
            return false;
        }

        Logger.Info("Matchmaker " + playersWaiting9.Count);
        List<MatchmakerPlayer> usersInMatch = new List<MatchmakerPlayer>();

        bool couldFindMatch = true;

        lock (playersWaiting9)
        {
            while (true)
            {
                int minDiff = int.MaxValue;
                MatchmakerPlayer bestMmp1 = null;
                MatchmakerPlayer bestMmp2 = null;
                for (int i = 0; i < playersWaiting9.Count - 1; i++)
                {
                    int dif = playersWaiting9[i + 1].Elo - playersWaiting9[i].Elo;
                    if (dif < minDiff)
                    {
                        if (!playersWaiting9[i + 1].Peer.IsConnected)
                        {
                            playersWaiting9.RemoveAt(i + 1);
                            continue;
                        }
                        else if (!playersWaiting9[i].Peer.IsConnected)
                        {
                            playersWaiting9.RemoveAt(i);
                            continue;
                        }
                        bestMmp1 = playersWaiting9[i + 1];
                        bestMmp2 = playersWaiting9[i];
                        minDiff = dif;
                    }
                }
                if (minDiff >= maxDiffBetweenPlayersElo)
                {
                    couldFindMatch = false;
                    break;
                }
                RemoveMatchmakerPlayer9(bestMmp1.Username,bestMmp1.Elo);
                RemoveMatchmakerPlayer9(bestMmp2.Username, bestMmp2.Elo);
                usersInMatch.Add(bestMmp1);
                usersInMatch.Add(bestMmp2);
                break;
            }
        }

        return couldFindMatch && StartMatch9(usersInMatch);
    }

    /// <summary>
    /// Same pairing as TryToStartAMatch1, applied to the eighteen-hole queue with its own remove
    /// and start methods.
    /// </summary>
    private bool TryToStartAMatch18()
    {
        if (playersWaiting18.Count < PlayersPerMatch)
        {
            return false;
        }
        Logger.Info("Matchmaker " + playersWaiting18.Count);
        List<MatchmakerPlayer> usersInMatch = new List<MatchmakerPlayer>();

        bool couldFindMatch = true;

        lock (playersWaiting18)
        {
            while (true)
            {
                int minDiff = int.MaxValue;
                MatchmakerPlayer bestMmp1 = null;
                MatchmakerPlayer bestMmp2 = null;
                for (int i = 0; i < playersWaiting18.Count - 1; i++)
                {
                    int dif = playersWaiting18[i + 1].Elo - playersWaiting18[i].Elo;
                    if (dif < minDiff)
                    {
                        if (!playersWaiting18[i + 1].Peer.IsConnected)
                        {
                            playersWaiting18.RemoveAt(i + 1);
                            continue;
                        }
                        else if (!playersWaiting18[i].Peer.IsConnected)
                        {
                            playersWaiting18.RemoveAt(i);
                            continue;
                        }                        
                        bestMmp1 = playersWaiting18[i + 1];
                        bestMmp2 = playersWaiting18[i];
                        minDiff = dif;
                    }
                }
                if (minDiff >= maxDiffBetweenPlayersElo)
                {
                    couldFindMatch = false;
                    break;
                }
                RemoveMatchmakerPlayer18(bestMmp1.Username, bestMmp1.Elo);
                RemoveMatchmakerPlayer18(bestMmp2.Username, bestMmp2.Elo);
                usersInMatch.Add(bestMmp1);
                usersInMatch.Add(bestMmp2);
                break;
            }
        }

        return couldFindMatch && StartMatch18(usersInMatch);
    }

    /// <summary>
    /// Removes only an entry matching both username and Elo. The change event fires only on an
    /// actual removal and reports the new count after the lock is released.
    /// </summary>
    public void RemoveMatchmakerPlayer1(string username,int elo)
    {
        bool removed = false;

        lock (playersWaiting1)
        {
            int index = ContainsPlayer(username, elo,playersWaiting1);
            if (index >= 0)
            {
                playersWaiting1.RemoveAt(index);
                removed = true;
            }
        }
        if (removed && WaitingPlayers1Changed != null)
            WaitingPlayers1Changed(playersWaiting1.Count);
    }

    /// <summary>
    /// Nine-hole counterpart of RemoveMatchmakerPlayer1.
    /// </summary>
    public void RemoveMatchmakerPlayer9(string username, int elo)
    {
        bool removed = false;

        lock (playersWaiting9)
        {
            int index = ContainsPlayer(username, elo, playersWaiting9);
            if (index >= 0)
            {
                playersWaiting9.RemoveAt(index);
                removed = true;
            }
        }
        if (removed && WaitingPlayers9Changed != null)
            WaitingPlayers9Changed(playersWaiting9.Count);
    }

    /// <summary>
    /// Eighteen-hole counterpart of RemoveMatchmakerPlayer1.
    /// </summary>
    public void RemoveMatchmakerPlayer18(string username, int elo)
    {
        bool removed = false;

        lock (playersWaiting18)
        {
            int index = ContainsPlayer(username, elo, playersWaiting18);
            if (index >= 0)
            {
                playersWaiting18.RemoveAt(index);
                removed = true;
            }
        }
        if (removed && WaitingPlayers18Changed != null)
            WaitingPlayers18Changed(playersWaiting18.Count);
    }

    /// <summary>
    /// Adds the player in Elo order unless an entry with the same username and Elo already exists,
    /// so repeated requests do not duplicate the player; the event fires only when the list grew.
    /// </summary>
    public void AddMatchmakerPlayer1(MatchmakerPlayer player)
    {
        bool addedPlayer = false;

        lock (playersWaiting1)
        {
            var index = ContainsPlayer(player.Username, player.Elo,playersWaiting1);
            if (index < 0)
            {
                AddPlayerTo(player, playersWaiting1);
                addedPlayer = true;
            }
        }

        if (addedPlayer && WaitingPlayers1Changed != null)
            WaitingPlayers1Changed(playersWaiting1.Count);
    }

    /// <summary>
    /// Nine-hole counterpart of AddMatchmakerPlayer1.
    /// </summary>
    public void AddMatchmakerPlayer9(MatchmakerPlayer player)
    {
        bool addedPlayer = false;

        lock (playersWaiting9)
        {
            var index = ContainsPlayer(player.Username, player.Elo, playersWaiting9);
            if (index < 0)
            {
                AddPlayerTo(player, playersWaiting9);
                addedPlayer = true;
            }
                
        }

        if (addedPlayer && WaitingPlayers9Changed != null)
            WaitingPlayers9Changed(playersWaiting9.Count);
    }

    /// <summary>
    /// Eighteen-hole counterpart of AddMatchmakerPlayer1.
    /// </summary>
    public void AddMatchmakerPlayer18(MatchmakerPlayer player)
    {
        bool addedPlayer = false;

        lock (playersWaiting18)
        {
            var index = ContainsPlayer(player.Username, player.Elo, playersWaiting18);
            if (index < 0)
            {
                AddPlayerTo(player, playersWaiting18);
                addedPlayer = true;
            }
                
        }

        if (addedPlayer && WaitingPlayers18Changed != null)
            WaitingPlayers18Changed(playersWaiting18.Count);
    }


    /// <summary>
    /// Inserts at the index from GetInsertPosition, which keeps ascending Elo and places the player
    /// after any others with the same rating.
    /// </summary>
    private void AddPlayerTo(MatchmakerPlayer player,List<MatchmakerPlayer> list)
    {
        Debug.Log("adding player, count " + list.Count);
        if (list.Count == 0)
        {
            list.Add(player);
        }
        else
        {
            int insertIndex = GetInsertPosition(player, list);
            
            
            list.Insert(insertIndex, player);
        }
    }

    /// <summary>
    /// Returns the index of the entry with this username and Elo, or -1. A one-element list is
    /// compared by username alone, so there the Elo argument plays no part.
    /// </summary>
    private int ContainsPlayer(string username, int elo, List<MatchmakerPlayer> list)
    {
        if (list.Count == 0)
            return -1;
        if (list.Count == 1)
            return list[0].Username==username? 0:-1;
        return BinarySearch(list, username, elo, 0, list.Count - 1);

        
    }

    /// <summary>
    /// binary search for MMP in list by matching username and elo
    /// </summary>
    /// <param name="list"></param>
    /// <param name="username"></param>
    /// <param name="elo"></param>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <returns></returns>
    private int BinarySearch(List<MatchmakerPlayer> list, string username, int elo, int l, int r)
    {
        // Narrows [l, r] by Elo on the ascending list. On reaching an entry with the wanted Elo,
        // it walks the run of equal ratings in both directions for the username. Example: Elos
        // 900, 1000, 1000, 1200, searching for user b with 1000, where b is at index 2: mid is 1
        // and its Elo matches but its name does not, the left walk stops at index 0 (900), and the
        // right walk finds index 2.
        if (r >= l) {
            int mid = l + (r - l) / 2;
 
            // If the element is present at the 
            // middle itself
            if (list[mid].Elo == elo)
            {
                if (list[mid].Username == username)
                    return mid;
                //if elo is same but user doesnt match..
                for (int i = mid - 1; i >= 0 && list[i].Elo ==elo; i--)
                {
                    if (list[i].Username == username)
                        return i;
                }
                for (int i = mid + 1; i < list.Count && list[i].Elo == elo; i++)
                {
                    if (list[i].Username == username)
                        return i;
                }
                return -1;

            }

            // If element is smaller than mid, then 
            // it can only be present in left subarray 
            if (list[mid].Elo > elo)
                return BinarySearch( list,  username,  elo, l, mid - 1);
 
            // Else the element can only be present 
            // in right subarray 
            return BinarySearch( list,  username,  elo, mid + 1, r);
        }
 
        // We reach here when element is not present 
        // in array 
        return -1;
        
    }

    /// <summary>
    /// Covers the whole list; it is only reached with at least one element, because AddPlayerTo
    /// appends to an empty list directly.
    /// </summary>
    private int GetInsertPosition(MatchmakerPlayer player, List<MatchmakerPlayer> list)
    {
        return SearchInsertPosition(list, player, 0, list.Count - 1);
    }

    /// <summary>
    /// recursive search to find position where to place new player into sorted list
    /// </summary>
    /// <param name="list"></param>
    /// <param name="player"></param>
    /// <param name="low"></param>
    /// <param name="high"></param>
    /// <returns></returns>
    int SearchInsertPosition(List<MatchmakerPlayer> list, MatchmakerPlayer player,int low,int high)
    {
        int elo = player.Elo;
        // Base case once the range has shrunk to one slot or crossed: step past any run equal to
        // elo, then place before list[low] if elo is not larger, otherwise after it. Example: Elos
        // 1000 and 1500 with a new 1300 give mid 0, then range [1, 1], and 1300 <= 1500 returns
        // index 1.
        if (high <= low)
        {
            Debug.Log("porovnavam: " + elo + "  " + list[low].Elo + " | " + low);

            while (low < list.Count && elo == list[low].Elo)
            {
                Debug.Log("posuvam: " + elo + "  " + list[low].Elo + " | " + (low + 1));
                low++;
            }
            // Reached when a run of equal Elos extends to the end of the list, so the player is
            // appended.
            if (low == list.Count)
            {
                Debug.Log("index==count" );
                return low;
            }
                
            Debug.Log("koniec: " + (elo <= list[low].Elo ? low : low + 1));
            return (elo <= list[low].Elo) ? low : low + 1;
         }
 
        int mid = (low + high) / 2;
 
        // A direct hit moves past every equal Elo to the right, so the new player lands after
        // existing ties. Example: Elos 1000, 1200, 1200, 1500 with a new 1200: mid is 1, the walk
        // stops at index 3, and inserting there keeps 1500 last.
        if (elo == list[mid].Elo)
        {
            while (mid < list.Count && elo == list[mid].Elo)
            {
                mid++;
            }
            if (mid == list.Count)
                return mid;
            return mid ;
        }
            
 
        if (elo > list[mid].Elo)
            return SearchInsertPosition(list, player, mid + 1, high);
        return SearchInsertPosition(list, player, low, mid - 1);
    }

    /// <summary>
    /// On success, records a Match under the spawn id with the spawn code the server must later
    /// present in RegisterGameServerDetails; players are told nothing until that registration
    /// arrives.
    /// </summary>
    private bool StartMatch1(List<MatchmakerPlayer> usersInMatch)
    {
        SpawnTask spawnTask = SpawnGameServer(usersInMatch,QueueType.OneHole);

        if (spawnTask == null)
        {
            Logger.Info("no gameservers available");
            ReturnPlayersToMatchmaker1(usersInMatch);
            return false;
        }

        Match m = new Match(spawnTask.SpawnId, usersInMatch) { SpawnCode = spawnTask.SpawnCode };
        matches.Add(m.SpawnId, m);
        if (GamesUnderwayChanged != null)
            GamesUnderwayChanged(matches.Count);

        return true;
    }

    /// <summary>
    /// Nine-hole counterpart of StartMatch1, returning players to the nine-hole queue on failure.
    /// </summary>
    private bool StartMatch9(List<MatchmakerPlayer> usersInMatch)
    {
        SpawnTask spawnTask = SpawnGameServer(usersInMatch, QueueType.NineHoles);

        if (spawnTask == null)
        {
            Logger.Info("no gameservers available");
            ReturnPlayersToMatchmaker9(usersInMatch);
            return false;
        }

        Match m = new Match(spawnTask.SpawnId, usersInMatch) { SpawnCode = spawnTask.SpawnCode };
        matches.Add(m.SpawnId, m);
        if (GamesUnderwayChanged != null)
            GamesUnderwayChanged(matches.Count);
        
        return true;
    }

    /// <summary>
    /// Eighteen-hole counterpart of StartMatch1, returning players to the eighteen-hole queue on
    /// failure.
    /// </summary>
    private bool StartMatch18(List<MatchmakerPlayer> usersInMatch)
    {
        SpawnTask spawnTask = SpawnGameServer(usersInMatch, QueueType.EighteenHoles);

        if (spawnTask == null)
        {
            Logger.Info("no gameservers available");
            ReturnPlayersToMatchmaker18(usersInMatch);
            return false;
        }

        Match m = new Match(spawnTask.SpawnId, usersInMatch) { SpawnCode = spawnTask.SpawnCode };
        matches.Add(m.SpawnId, m);
        if (GamesUnderwayChanged != null)
            GamesUnderwayChanged(matches.Count);

        return true;
    }

    /// <summary>
    /// Builds spawn options for a challenge: start hole, hole count, level and random flag all come
    /// from the packet, and the user count is fixed at 2. The scene name joins level and hole, so
    /// level 2 with hole 5 gives Level2_Hole5.
    /// </summary>
    private SpawnTask SpawnGameServer(ChallengePacket packet)
    {
        Dictionary<string, string> spawnOptions = new Dictionary<string, string>();
        spawnOptions.Add(CustomSpawner.TYPE, "Challenge");
        spawnOptions.Add("Duration", "-1");
        spawnOptions.Add("UserCount", "2");

        int holeIndex = packet.HoleIndex;
        int pocetJamiek = packet.PocetJamiek;
        int levelIndex = packet.MapIndex;

        spawnOptions.Add(CustomSpawner.IS_RANDOM, packet.IsRandom.ToString());
        spawnOptions.Add(CustomSpawner.POCET_JAMIEK, pocetJamiek.ToString());
        spawnOptions.Add(CustomSpawner.STARTHOLE, holeIndex.ToString());
        spawnOptions.Add(CustomSpawner.LEVEL, levelIndex.ToString());

        spawnOptions.Add(MsfDictKeys.SceneName, "Level" + levelIndex + "_Hole" + holeIndex);


        SpawnTask spawnTask = spawnersModule.Spawn(spawnOptions, string.Empty);
        if (spawnTask == null)
        {
            Logger.Info("Busy");
            return null;
        }
        return spawnTask;
    }

    

    /// <summary>
    /// Builds spawn options for a queued duel. One hole picks a start hole from 1 to 18 because
    /// Random.Range excludes its integer maximum, nine holes start at hole 1 or 10, and eighteen
    /// holes start at hole 1; the level is drawn from 0 to pocetEdicii - 1, and the queue type is
    /// sent as its integer value.
    /// </summary>
    private SpawnTask SpawnGameServer(List<MatchmakerPlayer> usersInMatch, QueueType type)
    {
        Dictionary<string, string> spawnOptions = new Dictionary<string, string>();
        spawnOptions.Add(CustomSpawner.TYPE, "Duel");
        spawnOptions.Add("Duration", "-1");
        spawnOptions.Add("UserCount", usersInMatch.Count.ToString());
        int holeIndex=0;
        int pocetJamiek=0;
        if (type==QueueType.OneHole)
        {
            holeIndex = Random.Range(1, 19); // 18 holes of map 1;
            pocetJamiek = 1;
        }            
        else if(type==QueueType.NineHoles)
        {
            holeIndex = Random.Range(0, 2) != 0? 10 : 1; //9 holes of front and back
            pocetJamiek = 9;
        }
        else if(type == QueueType.EighteenHoles)
        {
            holeIndex = 1;
            pocetJamiek = 18;
        }
        else
        {
            Logger.Error("Queue type is invalid");
            return null;
        }

        int levelIndex = Random.Range(0,pocetEdicii);

        spawnOptions.Add(CustomSpawner.IS_RANDOM, "false");
        spawnOptions.Add(CustomSpawner.POCET_JAMIEK, pocetJamiek.ToString());
        spawnOptions.Add(CustomSpawner.STARTHOLE, holeIndex.ToString());
        spawnOptions.Add(CustomSpawner.LEVEL, levelIndex.ToString());
        spawnOptions.Add(CustomSpawner.QUEUE_TYPE, ((int) type).ToString());

        spawnOptions.Add(MsfDictKeys.SceneName, "Level" + levelIndex + "_Hole" + holeIndex);

        // A null spawn task means the spawners module did not accept the request; callers treat
        // that as no server available.
        SpawnTask spawnTask = spawnersModule.Spawn(spawnOptions, string.Empty);
        if (spawnTask == null)
        {
            Logger.Info("Busy");
            return null;
        }
        return spawnTask;
    }


    /// <summary>
    /// Re-adds a pair after a failed spawn; the same MatchmakerPlayer objects are reinserted, each
    /// at its Elo position.
    /// </summary>
    private void ReturnPlayersToMatchmaker1(List<MatchmakerPlayer> usersInMatch)
    {
        foreach (MatchmakerPlayer mmp in usersInMatch)
        {
            AddMatchmakerPlayer1(mmp);
        }
    }

    private void ReturnPlayersToMatchmaker9(List<MatchmakerPlayer> usersInMatch)
    {
        foreach (MatchmakerPlayer mmp in usersInMatch)
        {
            AddMatchmakerPlayer9(mmp);
        }
    }

    private void ReturnPlayersToMatchmaker18(List<MatchmakerPlayer> usersInMatch)
    {
        foreach (MatchmakerPlayer mmp in usersInMatch)
        {
            AddMatchmakerPlayer18(mmp);
        }
    }

    /// <summary>
    /// Sends every player in the match one message with the spawn id, machine id, ports, spawn code
    /// and types stored at registration.
    /// </summary>
    private void NotifyClientsAndStartMatch(Match match)
    {
        IMessage msg = Msf.Create.Message((short) MatchmakingMessages.NotifyGameServerDetails,
            new GameServerMatchDetailsPacket()
            {
                SpawnId = match.SpawnId,
                MachineId = match.MachineId,
                AssignedPort = match.AssignedPort,
                SpawnCode = match.SpawnCode,
                GamePort = match.GamePort,
                Type = match.Type,
                QueueType = match.QueueType
            });

        foreach (var mmp in match.Players)
        {
            mmp.Peer.SendMessage(msg);
        }
    }

    /// <summary>
    /// Must be called after Initialize, which creates the set; providers added later are included
    /// in subsequent game searches.
    /// </summary>
    public void AddProvider(IGamesProvider provider)
    {
        GameProviders.Add(provider);
    }

    /// <summary>
    /// Decodes the request body as a string dictionary of filters, passes it with the requesting
    /// peer to every provider, and replies with all their public games serialized as one packet
    /// list, which is empty when no provider is registered.
    /// </summary>
    private void HandleFindGames(IIncommingMessage message)
    {
        var games = new List<GameInfoPacket>();

        var filters = new Dictionary<string, string>().FromBytes(message.AsBytes());

        foreach (var gameProvider in GameProviders)
        {
            games.AddRange(gameProvider.GetPublicGames(message.Peer, filters));
        }

        var bytes = games.Select(l => (ISerializablePacket) l).ToBytes();

        message.Respond(bytes, ResponseStatus.Success);
    }
}
