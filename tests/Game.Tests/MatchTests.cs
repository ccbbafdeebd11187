/*
 * Plays whole matches through real processes. The constructor empties the database and points the
 * spawner at the built host with the gameserver argument, so each queue, challenge or lobby the
 * master handles spawns an actual game server. InGame opens a player's two connections to that
 * server and keeps its "Start Game" and game-end messages. ClientProcess drives a full client over
 * standard input and keeps what it prints. Tests wait with Master.Until for these to show up, then
 * read the results in the users table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Barebones.MasterServer;
using Barebones.Networking;
using Xunit;

/// <summary>
/// Online matches on real game servers: the spawner starts the built `host gameserver` as it does
/// for a master started as README says, and the players reach it as the client does.
/// </summary>
[Collection("master")]
public class MatchTests
{
    /// <summary>
    /// Runs before each test, so every test starts with no users and with the spawner launching a
    /// real game server, even if a test in another class of the collection set it to record spawns
    /// or to no command.
    /// </summary>
    public MatchTests(Master master)
    {
        Master.ClearDatabase();
        SpawnersModule.SpawnCommand = Path.Combine(AppContext.BaseDirectory, "host");
        SpawnersModule.SpawnCommandArgs = "gameserver";
    }

    /// <summary>
    /// A player's two connections to its game server: the game server's socket (AssignedPort),
    /// which gets "Start Game" and the game's end, and the UNET client (GamePort), which sends
    /// the commands of the client's player.
    /// </summary>
    private class InGame : IDisposable
    {
        /// <summary>
        /// Receives the game server's own messages: the two handlers below add them to Messages,
        /// which Started and End scan.
        /// </summary>
        public readonly IClientSocket Socket = new ClientSocketTcp();
        public readonly List<IIncommingMessage> Messages = new List<IIncommingMessage>();
        private readonly TcpClient unet;

        public InGame(string name, string address, int assignedPort, int gamePort)
        {
            // The handlers are set before Connect, so messages sent as soon as the connection is
            // up already have a handler.
            Socket.SetHandler(MsgOperationCode.GAME_SERVER_MESSAGE, message => Messages.Add(message));
            Socket.SetHandler(MsgOperationCode.GAME_SERVER_GAME_END, message => Messages.Add(message));
            Socket.Connect(address, assignedPort);
            Master.Until(() => Socket.IsConnected);
            // The game port takes plain text lines, one command per line, as written below.
            unet = new TcpClient(address, gamePort);
            // Ready in the server's scene, then what the client's player commands when it starts: its name and score lists.
            unet.GetStream().Write(Encoding.UTF8.GetBytes("ready\ncmd PlayerNetworkStats CmdPlayerNameUpdate " + name + "\n"
                + "cmd PlayerNetworkStats CmdStrokeListCreate\ncmd PlayerNetworkStats CmdScoreListCreate\n"));
        }

        /// <summary>
        /// True once any text message of this opcode reads "Start Game"; other messages of the same
        /// opcode do not count.
        /// </summary>
        public bool Started => Messages.Any(m => m.OpCode == MsgOperationCode.GAME_SERVER_MESSAGE && m.AsString() == "Start Game");

        /// <summary>
        /// The first game-end message read as a GameEndPacket, or null while none has come; it is
        /// deserialized again on every read.
        /// </summary>
        public GameEndPacket End => Messages.Where(m => m.OpCode == MsgOperationCode.GAME_SERVER_GAME_END).Select(m => m.Deserialize(new GameEndPacket())).FirstOrDefault();

        /// <summary>
        /// Closes the game connection, then the socket; the duel test calls this mid-game to make a
        /// player leave.
        /// </summary>
        public void Dispose()
        {
            unet.Close();
            Socket.Disconnect();
        }

        /// <summary>
        /// Waits for the master to push this player its game server details, then connects to the
        /// machine and the two ports they name.
        /// </summary>
        public static InGame Join(Player player, string name)
        {
            var details = QueueTests.Details(player);
            return new InGame(name, details.MachineId, details.AssignedPort, details.GamePort);
        }
    }

    /// <summary>A client as its player starts it (`host client`), fed typed lines; what it prints is kept.</summary>
    private class ClientProcess : IDisposable
    {
        private readonly Process process;
        private readonly List<string> output = new List<string>();
        /// <summary>The client's PlayerPrefs file.</summary>
        public readonly string Prefs;

        public ClientProcess(string name)
        {
            // Each client gets its own prefs file named after the player. It is deleted first so
            // the client starts from empty settings, and the test reads it afterwards for the
            // stored results.
            var prefs = Prefs = Path.Combine(Path.GetTempPath(), "minigolf-test-" + name + ".prefs");
            File.Delete(prefs);
            process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "host"),
                "client --master 127.0.0.1:" + Master.Port + " --name " + name + " --prefs " + prefs)
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            // OutputDataReceived fires on another thread, so output is locked here and in Printed;
            // a null Data marks the end of the stream, which Printed skips.
            process.OutputDataReceived += (sender, line) => { lock (output) output.Add(line.Data); };
            process.BeginOutputReadLine();
        }

        public void Type(params string[] lines)
        {
            foreach (var line in lines)
                process.StandardInput.WriteLine(line);
        }

        public bool Printed(string text)
        {
            lock (output) return output.Any(line => line != null && line.Contains(text));
        }

        /// <summary>Pulls the ball back from the screen's middle by this many pixels and lets go.</summary>
        public void Shoot(int pull)
        {
            // Touches the screen centre (960, 540), then moves and releases pull pixels higher,
            // e.g. Shoot(200) releases at y 340.
            Type("touch began 960 540", "wait 0.1", "touch moved 960 " + (540 - pull), "wait 0.1", "touch ended 960 " + (540 - pull));
        }

        public void Dispose()
        {
            // Asks the client to quit and kills it if it has not exited within five seconds.
            Type("quit");
            if (!process.WaitForExit(5000))
                process.Kill();
        }
    }

    [Fact]
    public void TwoClientsPlayADuelByStrokesAndTheOneWhoHolesInFewerWinsTheRating()
    {
        using (var ann = new ClientProcess("mAnn"))
        using (var bob = new ClientProcess("mBob"))
        {
            // Both clients must be logged in before they are sent into the duel queue.
            Master.Until(() => ann.Printed("Logged in: mAnn") && bob.Printed("Logged in: mBob"), 30);
            foreach (var client in new[] { ann, bob })
                client.Type("click Canvas/Menu/MainPanel/Play", "click Canvas/Menu/PlayPanel/Duel", "click Canvas/Menu/Duel/Window/Play");
            Master.Until(() => ann.Printed("Game started") && bob.Printed("Game started"), 60);
            ann.Type("wait 1");
            ann.Shoot(200);
            // The second player's weak shot (pull 20), a wait and a full shot make two strokes,
            // which the bestStrokesLevel1=2 check below expects, so the first player wins.
            bob.Shoot(20);
            bob.Type("wait 5");
            bob.Shoot(200);
            // The loser's total_games reaching 1 shows the master has stored the result; only then
            // are the ratings read: 1015 for the winner, 985 for the loser.
            Master.Until(() => (int)Master.Sql("SELECT total_games FROM users WHERE username = 'mBob'") == 1, 60);
            Assert.Equal(1015, Master.Sql("SELECT elo1 FROM users WHERE username = 'mAnn'"));
            Assert.Equal(985, Master.Sql("SELECT elo1 FROM users WHERE username = 'mBob'"));
            // Both players' results came before the menu: the winner's fruits (100, and the win's 20 with 30 % on top) and
            // the loser's best strokes on the course.
            Master.Until(() => File.ReadAllText(ann.Prefs).Contains("fruits=126") && File.ReadAllText(bob.Prefs).Contains("bestStrokesLevel1=2"));
        }
    }

    [Fact]
    public void QueuedPlayersPlayADuelOnASpawnedGameServerAndTheOneWhoStaysWinsTheRating()
    {
        // Both players enter the queue at 1000, and each joins the game server the master spawns
        // for them.
        using (var ivy = QueueTests.Queued("Ivy", 1000))
        using (var jon = QueueTests.Queued("Jon", 1000))
        using (var ivysGame = InGame.Join(ivy, "Ivy"))
        using (var jonsGame = InGame.Join(jon, "Jon"))
        {
            Master.Until(() => ivysGame.Started && jonsGame.Started, 15);
            // The first player leaves mid-game by closing both connections; the game server then
            // ends the game with the player who stayed as winner.
            ivysGame.Dispose();
            // Two pushes per player are the game server details and the rating update that Queued
            // listens for.
            Master.Until(() => jonsGame.End != null && ivy.Pushed.Count == 2 && jon.Pushed.Count == 2, 30);
            Assert.True(jonsGame.End.Success);
            Assert.Equal("Jon", jonsGame.End.Winner);
            Assert.Equal(1015, Master.Sql("SELECT elo1 FROM users WHERE username = 'Jon'"));
            Assert.Equal(985, Master.Sql("SELECT elo1 FROM users WHERE username = 'Ivy'"));
            Assert.Equal(1, Master.Sql("SELECT won_games FROM users WHERE username = 'Jon'"));
            Assert.Equal(1, Master.Sql("SELECT total_games FROM users WHERE username = 'Ivy'"));
            // The rating update pushed to the player who left carries its new elo1.
            Assert.Equal(985, ivy.Received(MsgOperationCode.ELO_RATING_UPDATE, () => new EloRatingPacket())[0].Elo1);
        }
    }

    [Fact]
    public void AnAcceptedChallengesPlayersBothJoinItsGameServerAndTheGameStarts()
    {
        // Only the accept is sent, by the challenged player; that alone leads to the spawn that
        // both Join calls wait for.
        using (var kim = Player.LogIn("Kim").Listen((short)MatchmakingMessages.NotifyGameServerDetails))
        using (var lea = Player.LogIn("Lea").Listen((short)MatchmakingMessages.NotifyGameServerDetails))
        {
            lea.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT,
                new ChallengePacket { UserFrom = "Kim", UserTo = "Lea", MapIndex = 1, HoleIndex = 2, PocetJamiek = 1 }));
            using (var kimsGame = InGame.Join(kim, "Kim"))
            using (var leasGame = InGame.Join(lea, "Lea"))
                Master.Until(() => kimsGame.Started && leasGame.Started, 60);
        }
    }

    [Fact]
    public void ALobbysGameStartsWhenAllItsMembersAreInAndIsOverWhenTheyLeave()
    {
        var names = new[] { "Ann", "Ben", "Cid" };
        var players = names.Select(name => Player.LogIn(name)).ToList();
        // The first player creates the lobby and the other two join it by id; once all three are
        // members and ready, every player's lobby view must reach GameInProgress.
        var lobbies = new List<JoinedLobby> { LobbyTests.Create(players[0]) };
        foreach (var player in players.Skip(1))
            lobbies.Add(LobbyTests.Join(new MsfLobbiesClient(player.Socket), lobbies[0].Id));
        Master.Until(() => lobbies[0].Members.Count == 3);
        lobbies.ForEach(lobby => lobby.SetReadyStatus(true));
        Master.Until(() => lobbies.All(lobby => lobby.State == LobbyState.GameInProgress), 30);

        var games = new List<InGame>();
        for (int i = 0; i < names.Length; i++)
        {
            RoomAccessPacket access = null;
            // Each member asks for its own room access. The callback fills access, and the loop
            // waits for it before connecting to the room IP, assigned port and room port.
            lobbies[i].GetLobbyRoomAccess((got, error) => access = got);
            Master.Until(() => access != null);
            games.Add(new InGame(names[i], access.RoomIp, access.AssignedPort, access.RoomPort));
        }
        Master.Until(() => games.All(game => game.Started), 60);

        // Closing every game connection leaves the game server with no players, after which the
        // lobby must turn to GameOver.
        games.ForEach(game => game.Dispose());
        Master.Until(() => lobbies[0].State == LobbyState.GameOver, 30);
        players.ForEach(player => player.Dispose());
    }
}
