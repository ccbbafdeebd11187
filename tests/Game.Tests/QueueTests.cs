/*
 * Tests the master's ranked queues, duel results and challenges without real game servers: the
 * constructor empties the database and has Master record each spawn's arguments. Queued inserts a
 * user with a rating, logs in, listens for game server details and rating updates, and enters a
 * queue. GameServer then registers on behalf of the spawned server by sending the recorded
 * arguments back as NotifyGameServerDetails, after which Details waits for the packet each player
 * is pushed. Tests check the spawn arguments, the pushed messages and the users table.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using Xunit;

/// <summary>
/// Ranked queues, duels and challenges: the spawner's command only writes down its arguments, and
/// the test plays the game server those arguments were meant for.
/// </summary>
[Collection("master")]
public class QueueTests
{
    private readonly Master master;

    public QueueTests(Master master)
    {
        this.master = master;
        // Runs before each test, so every test starts with no users and with spawns recorded
        // rather than run, whatever command an earlier test set.
        Master.ClearDatabase();
        Master.RecordSpawns();
    }

    internal static Player Queued(string name, int elo1, QueueType queue = QueueType.OneHole)
    {
        // The row is inserted before login, so the matchmaker sees the given elo1 for this user.
        Master.Sql("INSERT INTO users SET username = @name, elo1 = @elo", ("@name", name), ("@elo", elo1));
        var player = Player.LogIn(name).Listen((short)MatchmakingMessages.NotifyGameServerDetails, MsgOperationCode.ELO_RATING_UPDATE);
        // The master answers "Ok" once the player is in the queue named by the QueueType's text.
        Assert.Equal("Ok", player.Request(MessageHelper.Create((short)MatchmakingMessages.RequestStartGame, queue.ToString())).AsString());
        return player;
    }

    private static void Leave(Player player, QueueType queue = QueueType.OneHole)
    {
        player.Request(MessageHelper.Create((short)MatchmakingMessages.RequestLeaveQueue, queue.ToString()));
    }

    /// <summary>Registers as the spawned game server, as it does once it is up.</summary>
    internal static Player GameServer(Dictionary<string, string> spawn, MatchType type)
    {
        // A new connection that never logs in sends the registration the spawned game server would
        // send.
        var server = new Player();
        server.Socket.SendMessage((short)MatchmakingMessages.NotifyGameServerDetails, new GameServerMatchDetailsPacket
        {
            SpawnId = int.Parse(spawn["msfSpawnId"]), MachineId = spawn["msfMachineIp"], SpawnCode = spawn["msfSpawnCode"],
            AssignedPort = int.Parse(spawn["msfAssignedPort"]), GamePort = int.Parse(spawn["msfGamePort"]),
            Type = type, QueueType = spawn.ContainsKey(CustomSpawner.QUEUE_TYPE) ? (QueueType)int.Parse(spawn[CustomSpawner.QUEUE_TYPE]) : QueueType.OneHole
        });
        return server;
    }

    internal static GameServerMatchDetailsPacket Details(Player player)
    {
        // Waits until exactly one details packet has reached this player, then returns it.
        Master.Until(() => player.Received((short)MatchmakingMessages.NotifyGameServerDetails, () => new GameServerMatchDetailsPacket()).Count == 1);
        return player.Received((short)MatchmakingMessages.NotifyGameServerDetails, () => new GameServerMatchDetailsPacket())[0];
    }

    [Fact]
    public void TwoQueuedPlayersGetOneGameServerAndAreToldWhereItIs()
    {
        using (var ann = Queued("Ann", 1000, QueueType.NineHoles))
        using (var ben = Queued("Ben", 1000, QueueType.NineHoles))
        {
            // Two players at equal rating in the nine-hole queue give one spawn: a Duel of 9 holes
            // tagged with the queue type's number.
            Master.Until(() => Master.Spawns().Count == 1);
            var spawn = Master.Spawns()[0];
            Assert.Equal("Duel", spawn[CustomSpawner.TYPE]);
            Assert.Equal("9", spawn[CustomSpawner.POCET_JAMIEK]);
            Assert.Equal(((int)QueueType.NineHoles).ToString(), spawn[CustomSpawner.QUEUE_TYPE]);

            // Each player gets its details only after the game server registers, and they must
            // match the spawn's id and assigned port.
            using (GameServer(spawn, MatchType.Duel))
                foreach (var details in new[] { Details(ann), Details(ben) })
                {
                    Assert.Equal(spawn["msfSpawnId"], details.SpawnId.ToString());
                    Assert.Equal(spawn["msfAssignedPort"], details.AssignedPort.ToString());
                    Assert.Equal(QueueType.NineHoles, details.QueueType);
                }
        }
    }

    [Fact]
    public void TheNearestRatingsArePairedWhateverOrderTheyQueuedIn()
    {
        // Queued in the order 1450, 1000, 1100: the 1000 and 1100 players, 100 apart, are paired,
        // and the 1450 player gets nothing within 20 frames and then leaves.
        using (var cid = Queued("Cid", 1450))
        using (var ann = Queued("Ann", 1000))
        using (var ben = Queued("Ben", 1100))
        {
            Master.Until(() => Master.Spawns().Count == 1);
            using (GameServer(Master.Spawns()[0], MatchType.Duel))
            {
                Details(ann);
                Details(ben);
                Master.Frames(20);
                Assert.Empty(cid.Pushed);
            }
            Leave(cid);
        }
    }

    [Fact]
    public void PlayersAsFarApartAsTheGapAreNotPairedAndLeavingTakesAPlayerOut()
    {
        using (var dan = Queued("Dan", 1000))
        using (var eve = Queued("Eve", 1400))
        {
            // 1000 and 1400 stay unpaired for 100 frames. A new 1000 player then gets no spawn
            // either, which shows the first 1000 player left: two players at 1000 would have been
            // paired.
            Master.Frames(100);
            Leave(dan);
            using (var fay = Queued("Fay", 1000))
            {
                Master.Frames(100);
                Assert.Empty(Master.Spawns());
                Leave(eve);
                Leave(fay);
            }
        }
    }

    [Fact]
    public void ANearerPairWithADisconnectedPlayerGivesWayToTheNearestConnectedPair()
    {
        var matchmaker = master.Module<CustomMatchmaker>();
        // Ten players per match keeps the queue from forming a match while it fills; the finally
        // puts 2 back for later tests.
        matchmaker.PlayersPerMatch = 10;
        try
        {
            // The 1300 player queues and disconnects. 1300 and 1310 would be the nearest pair, so
            // pairing 1000 with 1100 shows the disconnected player is passed over.
            Queued("Cid", 1300).Dispose();
            Master.Until(() => !master.Module<CustomAuthModule>().IsUserLoggedIn("Cid"));
            using (var ann = Queued("Ann", 1000))
            using (var ben = Queued("Ben", 1100))
            using (var dan = Queued("Dan", 1310))
            {
                // Back at 2, the matchmaker can pair the players now waiting.
                matchmaker.PlayersPerMatch = 2;
                Master.Until(() => Master.Spawns().Count == 1);
                using (GameServer(Master.Spawns()[0], MatchType.Duel))
                {
                    Details(ann);
                    Details(ben);
                    Master.Frames(20);
                    Assert.Empty(dan.Pushed);
                }
                Leave(dan);
            }
        }
        finally
        {
            matchmaker.PlayersPerMatch = 2;
        }
    }

    [Fact]
    public void WithoutAGameServerThePlayersGoBackToTheQueue()
    {
        // With no spawn command the spawn cannot start; once spawns are recorded again, the
        // players, back in the queue, get one spawn.
        SpawnersModule.SpawnCommand = null;
        using (Queued("Gus", 1000))
        using (Queued("Hal", 1000))
        {
            Master.Frames(100);
            Master.RecordSpawns();
            Master.Until(() => Master.Spawns().Count == 1);
        }
    }

    [Theory]
    [InlineData(QueueType.OneHole, "Ivy", "elo1", 1015, 985, 1)]
    [InlineData(QueueType.EighteenHoles, "-1", "elo18", 985, 985, 0)]
    public void ADuelsResultRewritesBothRatingsAndSendsThemToThePlayers(QueueType queue, string winner, string column, int ivyRating, int jonRating, int ivyWins)
    {
        // Rows: a one-hole win for the first player gives elo1 1015 and 985 and one win; an
        // eighteen-hole result with winner "-1" leaves both elo18 at 985 and no win.
        using (var ivy = Queued("Ivy", 1000, queue))
        using (var jon = Queued("Jon", 1000, queue))
        {
            Master.Until(() => Master.Spawns().Count == 1);
            var spawn = Master.Spawns()[0];
            using (var server = GameServer(spawn, MatchType.Duel))
            {
                Details(ivy);
                server.Socket.SendMessage((short)MatchmakingMessages.NotifyOfGameCompletion,
                    new GameServerMatchCompletionPacket { SpawnId = int.Parse(spawn["msfSpawnId"]), Success = true, Winner = winner });
                // Two pushes each are the game server details and the rating update.
                Master.Until(() => ivy.Pushed.Count == 2 && jon.Pushed.Count == 2);
            }
            Assert.Equal(ivyRating, Master.Sql($"SELECT {column} FROM users WHERE username = 'Ivy'"));
            Assert.Equal(jonRating, Master.Sql($"SELECT {column} FROM users WHERE username = 'Jon'"));
            Assert.Equal(ivyWins, Master.Sql("SELECT won_games FROM users WHERE username = 'Ivy'"));
            Assert.Equal(1, Master.Sql("SELECT total_games FROM users WHERE username = 'Jon'"));
            var told = ivy.Received(MsgOperationCode.ELO_RATING_UPDATE, () => new EloRatingPacket())[0];
            // The update sent to the first player carries the rating of the queue played: Elo1 for
            // one hole, Elo18 otherwise.
            Assert.Equal(queue == QueueType.OneHole ? told.Elo1 : told.Elo18, ivyRating);
        }
    }

    [Fact]
    public void AnAcceptedChallengeSpawnsAGameBothChallengersAreSentTo()
    {
        using (var kim = Player.LogIn("Kim").Listen(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT, MsgOperationCode.FRIENDS_CHALLENGE_DECLINE, (short)MatchmakingMessages.NotifyGameServerDetails))
        using (var lea = Player.LogIn("Lea").Listen((short)MatchmakingMessages.NotifyGameServerDetails))
        {
            // The decline is sent first and then the accept for the same challenge; the challenger
            // is told of both with the challenged player's name, and one game is spawned.
            var challenge = new ChallengePacket { UserFrom = "Kim", UserTo = "Lea", MapIndex = 0, HoleIndex = 3, PocetJamiek = 1 };
            lea.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE_DECLINE, challenge));
            lea.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT, challenge));
            Master.Until(() => kim.Pushed.Count == 2 && Master.Spawns().Count == 1);
            Assert.Equal("Lea", kim.Pushed.Single(m => m.OpCode == MsgOperationCode.FRIENDS_CHALLENGE_DECLINE).AsString());
            Assert.Equal("Lea", kim.Pushed.Single(m => m.OpCode == MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT).AsString());
            var spawn = Master.Spawns()[0];
            Assert.Equal("Challenge", spawn[CustomSpawner.TYPE]);
            // The spawn records the Challenge type and the challenge's HoleIndex 3 as its start
            // hole.
            Assert.Equal("3", spawn[CustomSpawner.STARTHOLE]);

            using (GameServer(spawn, MatchType.Challenge))
            {
                Assert.Equal(MatchType.Challenge, Details(kim).Type);
                Assert.Equal(MatchType.Challenge, Details(lea).Type);
            }
        }
    }
}
