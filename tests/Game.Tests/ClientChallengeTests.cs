/*
 * These tests drive friend challenges in both directions between the client, signed in as cAnn,
 * and a raw Player cBob on the test master. In one direction, the client's challenge reaches bob
 * as a FRIENDS_CHALLENGE push, bob's decline updates the Waiting panel, and the client's cancel
 * reaches bob. In the other, bob's challenge raises the popup, which the client can decline or
 * accept and bob can withdraw. The constructor runs before each test: it empties the database,
 * turns on spawn recording and makes cAnn and cBob friends.
 */
using System.Linq;
using Barebones.Networking;
using Xunit;

/// <summary>Challenges between the client and a friend (a raw player); the spawner only writes down its arguments.</summary>
[Collection("master")]
public class ClientChallengeTests
{
    private const string Popup = "Canvas/Popup";
    private const string Waiting = Client.Menu + "Waiting";

    public ClientChallengeTests(Master master)
    {
        Master.ClearDatabase();
        Master.RecordSpawns();
        Client.Befriend("cAnn", "cBob");
    }

    /// <summary>
    /// The helper waits until bob holds a push with this code and takes the latest one. It then
    /// clears every push bob holds, not just those with this code, so the next wait only sees later
    /// messages.
    /// </summary>
    private static ChallengePacket Challenge(short code, Player bob, out IIncommingMessage pushed)
    {
        Master.Until(() => bob.Pushed.Any(m => m.OpCode == code));
        pushed = bob.Pushed.Last(m => m.OpCode == code);
        bob.Pushed.Clear();
        return pushed.Deserialize(new ChallengePacket());
    }

    [Fact]
    public void AChallengeSentToAFriendIsDeclinedThenSentAgainAndCancelled()
    {
        using (var bob = Player.LogIn("cBob").Listen(MsgOperationCode.FRIENDS_CHALLENGE, MsgOperationCode.FRIENDS_CHALLENGE_CANCEL))
        using (Client.LogIn("cAnn"))
        {
            Client.Do("click " + Client.Menu + "Friends/List/cBob");
            Client.Do("click " + Client.Menu + "Friends/List/cBob/Buttons/Challenge");
            Assert.Equal("Challenge cBob", Client.Text(Client.Menu + "Challenge/Window/Title"));
            Client.Do("click " + Client.Menu + "Challenge/Window/Create");
            var sent = Challenge(MsgOperationCode.FRIENDS_CHALLENGE, bob, out _);
            // With nothing changed in the challenge window, the packet carries map 0, hole 1 and
            // 18 holes from cAnn to cBob.
            Assert.Equal("cAnn cBob 0 1 18", $"{sent.UserFrom} {sent.UserTo} {sent.MapIndex} {sent.HoleIndex} {sent.PocetJamiek}");
            Master.Until(() => Client.Shown(Waiting) && Client.Text(Waiting + "/Text") == "Waiting for cBob...");

            // Bob declines by sending the received packet back unchanged.
            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE_DECLINE, sent));
            Master.Until(() => Client.Text(Waiting + "/Text") == "cBob declined your challenge.");

            // Do fails if Create can't be reached, so this also checks that the challenge window
            // stays usable after a decline.
            Client.Do("click " + Client.Menu + "Challenge/Window/Create");
            Challenge(MsgOperationCode.FRIENDS_CHALLENGE, bob, out _);
            Client.Do("click " + Waiting + "/Cancel");
            // Cancel sends FRIENDS_CHALLENGE_CANCEL to bob, addressed to cBob.
            Assert.Equal("cBob", Challenge(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, bob, out _).UserTo);
            Master.Until(() => !Client.Shown(Waiting));
        }
    }

    [Fact]
    public void AFriendsChallengeShowsInThePopupToDeclineDropWhenCancelledAndAccept()
    {
        using (var bob = Player.LogIn("cBob").Listen(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT, MsgOperationCode.FRIENDS_CHALLENGE_DECLINE))
        using (Client.LogIn("cAnn"))
        {
            var challenge = new ChallengePacket { UserFrom = "cBob", UserTo = "cAnn", MapIndex = 1, HoleIndex = 4, PocetJamiek = 1 };
            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE, challenge));
            Master.Until(() => Client.Shown(Popup + "/Challenge"));
            // The hole label shows the packet's HoleIndex of 4.
            Assert.Equal("cBob Wanna challenge you: 4", Client.Text(Popup + "/Player") + " " + Client.Text(Popup + "/Invite") + " " + Client.Text(Popup + "/Challenge/Hole"));
            Client.Do("click " + Popup + "/Decline");
            // A decline closes the popup and pushes one message to bob whose payload is the
            // decliner's name.
            Master.Until(() => !Client.Shown(Popup) && bob.Pushed.Count == 1);
            Assert.Equal("cAnn", bob.Pushed[0].AsString());

            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE, challenge));
            Master.Until(() => Client.Shown(Popup));
            // A cancel from the challenger closes the open popup without the client answering.
            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, challenge));
            Master.Until(() => !Client.Shown(Popup));

            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE, challenge));
            Master.Until(() => Client.Shown(Popup));
            Client.Do("click " + Popup + "/Accept");
            // Accepting shows the loading text, pushes bob a second message and records exactly
            // one spawn request.
            Master.Until(() => Client.Loading == "Challenge accepted!\nPreparing server..." && bob.Pushed.Count == 2 && Master.Spawns().Count == 1);
            Assert.Equal("cAnn", bob.Pushed[1].AsString());
            Assert.Equal("Challenge", Master.Spawns()[0][CustomSpawner.TYPE]);
        }
    }
}
