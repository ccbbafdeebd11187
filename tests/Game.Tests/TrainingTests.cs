/*
 * Tests in the "training" collection, which TrainingLast orders after every other collection. Each
 * test reaches the offline menu through Training.Create, Training.Start or Training.Menu, drives
 * the client with typed clicks and drags via Client.Do, waits on Master.Until, and then checks GUI
 * text, PlayerPrefs or the running singletons. The menu is built and PlayerPrefs cleared only
 * once, so saved stars and fruits carry over from test to test. Each test must end on the main
 * panel, because the next Create starts by clicking MainPanel/Play; Training.Dispose or the test's
 * own clicks take it there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Barebones.MasterServer;
using UnityEngine;
using Xunit;

/// <summary>Training on a hole from the menu's Create: shots by drag and by buttons, the hole, its stars and fruits, the hazards and the round's end.</summary>
[Collection("training")]
public class TrainingTests
{
    /// <summary>
    /// Shared with Training so that both files address the in-game GUI clone's children under the
    /// same prefix.
    /// </summary>
    private const string Gui = Training.Gui;

    [Fact]
    public void ADragShotThroughTheFruitHolesTheBallForThreeStarsAndFruitsThenThePickerShowsThem()
    {
        using (Training.Create("Hole2"))
        {
            // The count is read before the shot, and the check is on the difference, because
            // earlier tests in this collection may already have added fruits to the saved prefs.
            int fruits = CurrencyManager.ZistiStavOvocia();
            // A 200-pixel drag downward sends the ball the other way, through the fruit and into
            // the hole in a single stroke.
            Training.Drag(0, -200);
            Master.Until(() => !Client.Shown("Course/Fruit"));
            Master.Until(() => Client.Shown(Gui + "EndStars"));
            Assert.Equal(3, Training.Stars());
            Assert.Equal("1", Client.Text(Gui + "EndStars/Strokes"));
            // The panel shows two parts and their sum: 50 + 40 = 90.
            Assert.Equal("50 + 40 (90)", Client.Text(Gui + "EndStars/Fruits"));
            Assert.Equal("1", Client.Text(Gui + "ScoreRows/PlayerScoreBoard/Holes/2"));
            Assert.Equal(3, PlayerPrefs.GetInt("Level0_Hole2"));
            // The stored count rises by 18, not by the 90 on the panel, so both values are checked
            // separately.
            Assert.Equal(fruits + 18, CurrencyManager.ZistiStavOvocia());

            // Leaving through MainMenu removes GUI(Clone), so the using block's Dispose returns
            // early without pressing Escape.
            Client.Do("click " + Gui + "EndStars/MainMenu");
            Master.Until(() => Client.Shown("Canvas/Menu/MainPanel") && !Client.Shown("GUI(Clone)"));
            Assert.Equal((fruits + 18).ToString(), Client.Text("Canvas/Menu/Fruits/Count"));
            Client.Do("click Canvas/Menu/MainPanel/Play");
            Client.Do("click Canvas/Menu/PlayPanel/Training");
            Client.Do("click Canvas/Menu/Challenge/Window/Holes");
            // The picker reads the 3 stars saved under Level0_Hole2 and shows Star3 full.
            Assert.Equal("star", Commands.Find("Canvas/Menu/HolePicker/Window/Hole2/Stars/Star3").GetComponent<UnityEngine.UI.Image>().sprite.name);
            // Closing the picker and the panels returns to the main panel, the state every other
            // test expects to start from.
            Client.Do("click Canvas/Menu/HolePicker/Window/Hole1");
            Client.Do("click Canvas/Menu/Challenge/Window/CloseButton");
            Client.Do("click Canvas/Menu/PlayPanel/BackButton");
        }
    }

    [Fact]
    public void TheMenuBuiltAgainAfterAGameConnectsToTheNextGameServerOnce()
    {
        // An empty training plays a game and leaves it, so the menu is built again before the
        // connect below.
        using (Training.Create()) { }
        // Port 0 lets the system pick free ports: listener 0 stands in for AssignedPort and
        // listener 1 for RoomPort.
        var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
        var connections = new[] { new List<TcpClient>(), new List<TcpClient>() };
        // Drains every pending connection on both listeners and returns true only once each
        // listener has at least one.
        bool Accept()
        {
            for (int i = 0; i < 2; i++)
                while (listeners[i].Pending())
                    connections[i].Add(listeners[i].AcceptTcpClient());
            return connections[0].Count > 0 && connections[1].Count > 0;
        }
        int Port(int i) => ((IPEndPoint)listeners[i].LocalEndpoint).Port;
        foreach (var listener in listeners)
            listener.Start();
        // A lobby's game-server notice: the game server's socket (AssignedPort) and the UNET client (RoomPort).
        MSFClientController.singleton.GoToStateConnectingToGameServer(new RoomAccessPacket { RoomIp = "127.0.0.1", AssignedPort = Port(0), RoomPort = Port(1) });
        Master.Until(Accept);
        // Twenty more frames, then one more drain, so a second connection to RoomPort would be
        // counted and fail the assertion below.
        Master.Frames(20);
        Accept();
        Assert.Equal(1, connections[1].Count);

        // The game server goes down: the menu shows again, with the dialogs of a client that is offline.
        foreach (var connection in connections[0].Concat(connections[1]))
            connection.Close();
        foreach (var listener in listeners)
            listener.Stop();
        // Closing every socket takes the game server down; the wait lasts until a dialog and the
        // main panel both show.
        Master.Until(() => Client.Dialog != null && Client.Shown("Canvas/Menu/MainPanel"));
        new Client().Dispose();
    }

    [Fact]
    public void ATrainingWhosePortIsTakenHostsOnTheNextPort()
    {
        // Port 5000 is held so that the training cannot host there.
        var taken = new TcpListener(IPAddress.Loopback, 5000);
        // If the port is busy already, it is still taken, which is all the test needs.
        try { taken.Start(); } catch (SocketException) { } // another program has it already
        try
        {
            using (Training.Create())
                Assert.NotEqual(5000, UnetNetworkManager.sSingleton.networkPort);
        }
        finally { taken.Stop(); }
    }

    [Fact]
    public void APlayerWhoLeavesTheHostTakesItsScoreRowAlong()
    {
        using (Training.Create())
        {
            // Fetched once; its child count tracks the score rows as players join and leave.
            var rows = Commands.Find(Gui + "ScoreRows").transform;
            // A raw TCP client on the host's port that sends newline-ended text commands.
            using (var other = new TcpClient("127.0.0.1", UnetNetworkManager.sSingleton.networkPort))
            {
                // Ready in the host's scene, then what its player commands when it starts.
                other.GetStream().Write(Encoding.UTF8.GetBytes("ready\ncmd PlayerNetworkStats CmdPlayerNameUpdate kbx\n"
                    + "cmd PlayerNetworkStats CmdStrokeListCreate\ncmd PlayerNetworkStats CmdScoreListCreate\n"));
                // A second row appears once the remote player's commands are handled; leaving the
                // inner using closes the socket.
                Master.Until(() => rows.childCount == 2);
            }
            Master.Until(() => rows.childCount == 1);
            // The row left over belongs to the local player, named "Player".
            Assert.Equal("Player", rows.GetChild(0).GetComponent<ScoreBoardElement>().usernameText.text);
        }
    }

    [Fact]
    public void AGameServerThatComesUpOnlyAfterTheConnectTimedOutIsNotConnectedTo()
    {
        Training.Menu();
        new Client().Dispose();
        // Two free ports are found and released at once, so nothing listens on them and the
        // connect attempt fails.
        var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
        foreach (var listener in listeners)
            listener.Start();
        var ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
        foreach (var listener in listeners)
            listener.Stop();
        MSFClientController.singleton.GoToStateConnectingToGameServer(new RoomAccessPacket { RoomIp = "127.0.0.1", AssignedPort = ports[0], RoomPort = ports[1] });
        // Closes the failure dialog that follows the timed-out connect.
        Client.Answer("Failed to connect to game server", "Close");

        // The game server's socket opens now: the client that gave up does not connect to it.
        var server = new TcpListener(IPAddress.Loopback, ports[0]);
        server.Start();
        System.Threading.Thread.Sleep(1000);
        bool connected = server.Pending();
        server.Stop();
        Assert.False(connected);
    }

    [Fact]
    public void TheButtonsAimAndShootAndTheStrokeCounterAndScoreRowGrow()
    {
        // With controls 1, Create clicks Controls/Next once if the saved index differs, which
        // brings up the on-screen buttons.
        using (Training.Create(controls: 1))
        {
            Assert.True(Client.Shown(Gui + "Controls/Shoot"));
            // Reset, then PowerUp, then Shoot makes one stroke without any drag.
            Client.Do("click " + Gui + "Controls/Reset");
            Client.Do("click " + Gui + "Controls/PowerUp");
            Client.Do("click " + Gui + "Controls/Shoot");
            Master.Until(() => Client.Text(Gui + "Hud/Strokes") == "1");
            // The buttons hide while the ball is moving.
            Assert.False(Client.Shown(Gui + "Controls"));
            Assert.Equal("1", Client.Text(Gui + "ScoreRows/PlayerScoreBoard/Holes/Total"));
            Master.Until(() => Client.Shown(Gui + "EndStars"));
            Assert.Equal(3, Training.Stars());
        }
    }

    [Fact]
    public void TheTestLevelButtonPlaysTheLevelWithoutItsLimits()
    {
        Training.Menu();
        Client.Do("click Canvas/Menu/MainPanel/Play");
        // Start runs the TestLevel click in place of Create's sequence, but still waits for one
        // player and for the ball to come to rest.
        using (Training.Start("click Canvas/Menu/PlayPanel/TestLevel"))
        {
            // The test level has 1000 strokes and a clock that starts at 16 minutes.
            Assert.Equal(1000, RoundManager.singleton.maxStrokesPerRound);
            Assert.StartsWith("16:", Client.Text(Gui + "Hud/Time"));
            Assert.Equal("1", Client.Text(Gui + "Hud/Hole"));
        }
    }

    [Fact]
    public void TheWaterSplashesAndTakesTheBallBackToWhereItWasShot()
    {
        using (Training.Create())
        {
            var start = Training.Ball.position;
            // A 200-pixel sideways drag sends the ball into the water.
            Training.Drag(200, 0);
            // The splash is the first Particles(Clone) to appear; aiming stays off until the ball
            // is put back.
            Master.Until(() => GameObject.Find("Particles(Clone)") != null);
            Assert.False(ClickRenderLineScript.singleton.enabled);
            Master.Until(() => ClickRenderLineScript.singleton.enabled);
            // The ball comes back within 0.1 of where it was shot, and the stroke still counts.
            Assert.True((Training.Ball.position - start).magnitude < 0.1f);
            Assert.Equal("1", Client.Text(Gui + "Hud/Strokes"));
        }
    }

    [Fact]
    public void OutOfBoundsTakesTheBallBack()
    {
        using (Training.Create())
        {
            Training.Drag(0, 200);
            // z below -5 means the ball has left the course; y above 0 with z above -1 means it
            // has been put back.
            Master.Until(() => Training.Ball.position.z < -5);
            Master.Until(() => Training.Ball.position.y > 0 && Training.Ball.position.z > -1);
            Training.Rest();
            // The start lies within 1 unit of the origin.
            Assert.True(Training.Ball.position.magnitude < 1);
        }
    }

    /// <summary>
    /// Two strokes give 2 stars and three give 1; with the one-stroke holes elsewhere giving 3,
    /// each stroke beyond the first costs a star.
    /// </summary>
    [Theory]
    [InlineData(2, 2)]
    [InlineData(3, 1)]
    public void StarsCountTheStrokesAgainstThePar(int strokes, int stars)
    {
        using (Training.Create())
        {
            // strokes - 1 short 20-pixel taps, each followed by a rest, then the long shot that
            // holes; for 3 strokes that is two taps and one shot.
            for (int i = 1; i < strokes; i++)
            {
                Training.Drag(0, -20);
                Training.Rest();
            }
            Training.Drag(0, -200);
            Assert.Equal(stars, Training.Stars());
            Assert.Equal(strokes.ToString(), Client.Text(Gui + "EndStars/Strokes"));
        }
    }

    [Fact]
    public void TheLastAllowedStrokeEndsTheHoleWithoutStars()
    {
        using (Training.Create())
        {
            // The limit is lowered on the running round, so the second short tap uses the last
            // allowed stroke.
            RoundManager.singleton.maxStrokesPerRound = 2;
            Training.Drag(0, -20);
            Training.Rest();
            Training.Drag(0, -20);
            Master.Until(() => Client.Shown(Gui + "Banners/Outofstrokes"));
            Assert.Equal(0, Training.Stars());
            Assert.Equal("3", Client.Text(Gui + "EndStars/Strokes"));
        }
    }

    [Fact]
    public void RestartPlaysTheHoleAgainAndAStarredHoleGivesNoFruitsTwice()
    {
        using (Training.Create())
        {
            Training.Drag(0, -200);
            Assert.Equal(3, Training.Stars());
            Client.Do("click " + Gui + "EndStars/Restart");
            // Restart hides the stars panel and sets the stroke counter back to "0"; Rest waits
            // for the ball to settle before the next shot.
            Master.Until(() => !Client.Shown(Gui + "EndStars"));
            Assert.Equal("0", Client.Text(Gui + "Hud/Strokes"));
            Training.Rest();
            Training.Drag(0, -200);
            Assert.Equal(3, Training.Stars());
            // The hole was already starred, so the second finish adds 0 + 0.
            Assert.Equal("0 + 0 (0)", Client.Text(Gui + "EndStars/Fruits"));
        }
    }

    [Fact]
    public void MoreHolesGoOnToTheNextHoleAndEndWithTheGamePanel()
    {
        using (Training.Create("All"))
        {
            // With pocetJamiek at 2 on the "All" course, the EndGame panel comes after the second
            // hole.
            RoundManager.singleton.pocetJamiek = 2;
            Training.Drag(0, -200);
            Master.Until(() => Client.Shown(Gui + "Hud") && Client.Text(Gui + "Hud/Hole") == "2");
            Assert.Equal("2", Client.Text(Gui + "Hud/Par"));
            Training.Rest();
            Training.Drag(0, -200);
            Master.Until(() => Client.Shown(Gui + "EndGame"));
            Assert.Equal("Game completed", Client.Text(Gui + "EndGame/Title"));
            Assert.Equal("2", Client.Text(Gui + "EndGame/Strokes"));
            Assert.Equal("2", Client.Text(Gui + "EndGame/Best"));
            // Two holes, one stroke each: 2 strokes and 150 + 0 fruits.
            Assert.Equal("150 + 0 (150)", Client.Text(Gui + "EndGame/Fruits"));
        }
    }
}
