/*
 * Tests the client's statistics panel and its ranked queue against the shared master. The spawner
 * is set to record the arguments a game server would have been started with. A queue test then
 * plays that game server itself and reports a result back. A second raw player logs in alongside
 * the client wherever a match needs two people.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The client's leaderboards and ranked queue; the spawner only writes down its arguments.</summary>
[Collection("master")]
public class ClientQueueTests
{
    /// <summary>
    /// Path prefixes of the statistics panel and of the queue panel within the client's menu.
    /// </summary>
    private const string Stats = Client.Menu + "StatisticsPanel/";
    private const string Queue = Client.Menu + "MainPanel/Queue";

    public ClientQueueTests(Master master)
    {
        Master.ClearDatabase();
        // Points the spawner at the recording script and deletes the old log, so Master.Spawns
        // lists only this test's spawns.
        Master.RecordSpawns();
    }

    /// <summary>
    /// Clicks through the menu in order: Play, Duel, then the holes option named by its child
    /// object (such as NineHoles or OneHole), then Play. It returns only once the queue panel
    /// shows.
    /// </summary>
    private static void JoinQueue(string holes)
    {
        Client.Do("click " + Client.Menu + "MainPanel/Play");
        Client.Do("click " + Client.Menu + "PlayPanel/Duel");
        Client.Do("click " + Client.Menu + "Duel/Window/" + holes);
        Client.Do("click " + Client.Menu + "Duel/Window/Play");
        Master.Until(() => Client.Shown(Queue));
    }

    /// <summary>
    /// The main Play button is expected to stay disabled while the player is queued.
    /// </summary>
    private static bool PlayEnabled => Commands.Find(Client.Menu + "MainPanel/Play").GetComponent<Button>().interactable;

    [Fact]
    public void TheLeaderboardsListTheTopFiveAndTheOwnRowAndSwitchByHoles()
    {
        // On elo1, cU1 to cU5 all rank above cAnn. On elo9 they all have 900, below cAnn's 1200.
        Master.Sql("INSERT INTO users (username, elo1, elo9) VALUES ('cU1', 1500, 900), ('cU2', 1400, 900), ('cU3', 1300, 900), " +
            "('cU4', 1200, 900), ('cU5', 1100, 900), ('cAnn', 1000, 1200)");
        using (Client.LogIn("cAnn"))
        {
            Client.Do("click " + Client.Menu + "MainPanel/Statistics");
            // Table1 holds the top five plus an extra own row, because cAnn is sixth. Table9 holds
            // five rows with no extra, because cAnn is already among the top there.
            Master.Until(() => Commands.Find(Stats + "Table1").transform.childCount == 6 && Commands.Find(Stats + "Table9").transform.childCount == 5);
            var table = Commands.Find(Stats + "Table1").transform;
            Assert.Equal("cU1 1500", Client.Text(Stats + "Table1/cU1/Name") + " " + table.GetChild(0).Find("Elo").GetComponent<Text>().text);
            // Child 5 is the own row appended after the top five, showing position 6.
            var own = table.GetChild(5);
            Assert.Equal("6 cAnn", own.Find("Position").GetComponent<Text>().text + " " + own.Find("Name").GetComponent<Text>().text);
            Assert.Equal(new Color32(0, 160, 255, 255), (Color32)own.Find("Name").GetComponent<Text>().color);

            // Switching to the nine-hole board hides the one-hole table.
            Client.Do("click " + Stats + "Top9");
            Assert.False(Client.Shown(Stats + "Table1"));
            Assert.Equal("cAnn", Commands.Find(Stats + "Table9").transform.GetChild(0).Find("Name").GetComponent<Text>().text);
            Client.Do("click " + Stats + "BackButton");
        }
    }

    [Fact]
    public void ARankedDuelFoundInTheQueueUpdatesTheStatisticsWithItsResult()
    {
        using (Client.LogIn("cAnn"))
        using (var bob = Player.LogIn("cBob"))
        {
            JoinQueue("NineHoles");
            Assert.False(PlayEnabled);
            // Waiting for the timer to read 1 sec checks that the queue time counts up while the
            // player waits.
            Master.Until(() => Client.Text(Queue + "/Time") == "1 sec");
            // With the client already queued for NineHoles, the second player's request is
            // expected to form a match and start a spawn.
            bob.Request(MessageHelper.Create((short)MatchmakingMessages.RequestStartGame, QueueType.NineHoles.ToString()));
            Master.Until(() => Master.Spawns().Count == 1);
            // The recorded spawn carries the hole count chosen in the queue.
            Assert.Equal("9", Master.Spawns()[0][CustomSpawner.POCET_JAMIEK]);

            // The master shares this process, where the game's scene would replace the master's
            // scene: the client leaves the game server's details unread (MatchTests joins games).
            Msf.Client.Connection.SetHandler((short)MatchmakingMessages.NotifyGameServerDetails, message => { });
            // Uses the recorded spawn's arguments to act as the game server the master believes it
            // started.
            using (var server = QueueTests.GameServer(Master.Spawns()[0], MatchType.Duel))
            {
                // The completion names the spawn by the msfSpawnId argument the spawner was given,
                // and reports cAnn as the winner.
                server.Socket.SendMessage((short)MatchmakingMessages.NotifyOfGameCompletion, new GameServerMatchCompletionPacket
                    { SpawnId = int.Parse(Master.Spawns()[0]["msfSpawnId"]), Success = true, Winner = "cAnn" });
                // The client's statistics refresh after the result; waiting on the game count
                // covers the round trip.
                Master.Until(() => Client.Text(Stats + "Games") == "1");
            }
            Assert.Equal("1", Client.Text(Stats + "Wins"));
            // One game and one win gives 1 / 1 = 100.
            Assert.Equal("100", Client.Text(Stats + "WinRate"));
        }
    }

    [Fact]
    public void LeavingTheQueueOrWaitingPastItsTimeTakesThePlayerOut()
    {
        using (Client.LogIn("cAnn"))
        {
            JoinQueue("OneHole");
            // Each frame advances one second of game time, capped at 2000 frames; the loop stops
            // as soon as the no-game dialog opens after 300 seconds.
            for (int i = 0; i < 2000 && Client.Dialog == null; i++)
                EngineHost.RunFrame(1f);
            Client.Answer("We could not find game for you in 300 seconds", "Close");
            // Closing the dialog should remove the queue panel and enable Play again.
            Master.Until(() => !Client.Shown(Queue) && PlayEnabled);

            JoinQueue("OneHole");
            Client.Do("click " + Queue + "/Leave");
            Master.Until(() => !Client.Shown(Queue) && PlayEnabled);
            using (var bob = Player.LogIn("cBob"))
            {
                // Since cAnn has left the OneHole queue, the second player alone must not form a
                // match. 60 frames, three seconds of game time, pass without any spawn.
                bob.Request(MessageHelper.Create((short)MatchmakingMessages.RequestStartGame, QueueType.OneHole.ToString()));
                Master.Frames(60);
                Assert.Empty(Master.Spawns());
                // Takes the second player out of the queue again, so no later test finds him
                // waiting there.
                bob.Request(MessageHelper.Create((short)MatchmakingMessages.RequestLeaveQueue, QueueType.OneHole.ToString()));
            }
        }
    }
}
