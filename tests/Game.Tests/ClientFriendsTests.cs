/*
 * These tests cover the client's friends panel against the master, with the client signed in as
 * cAnn and the other parties as raw Players. They drive the panel with typed commands, wait on its
 * labels through Master.Until, and check the master's tables through Master.Sql. Together they
 * cover adding a friend by name, accepting and declining incoming requests, removing a friend, the
 * master's error dialogs and the online players list. The constructor empties the database before
 * each test, so names like cBob exist only once a test inserts them.
 */
using Barebones.Networking;
using Xunit;

/// <summary>The client's friends list, requests and online players against the master; the other party is a raw player.</summary>
[Collection("master")]
public class ClientFriendsTests
{
    private const string Friends = Client.Menu + "Friends/";

    public ClientFriendsTests(Master master)
    {
        Master.ClearDatabase();
    }

    /// <summary>
    /// The helper waits for the prompt before typing, because Do asserts that its line reaches an
    /// object and the input field may not be shown yet. Button1 confirms the dialog.
    /// </summary>
    private static void AddByName(string name)
    {
        Client.Do("click " + Friends + "Add");
        Master.Until(() => Client.Dialog == "Enter friend's username:");
        Client.Do("type Canvas/DialogBox/Input " + name);
        Client.Do("click Canvas/DialogBox/Button1");
    }

    [Fact]
    public void AFriendAddedByNameAppearsOnceAcceptedAndCountsOnlineAsItLogsOutAndIn()
    {
        // The add only succeeds for a name already in users; an unknown name gives an error
        // dialog, as AnUnknownNameOrASecondRequestShowsTheMastersError shows.
        Master.Sql("INSERT INTO users (username) VALUES ('cBob')");
        using (Client.LogIn("cAnn"))
        {
            using (var bob = Player.LogIn("cBob").Listen(MsgOperationCode.FRIENDS_SEND_REQUEST))
            {
                AddByName("cBob");
                Master.Until(() => bob.Pushed.Count == 1);
                // The request push carries the sender's name.
                Assert.Equal("cAnn", bob.Pushed[0].AsString());
                // Friend1 is the requester (cAnn) and Friend2 the one who accepts.
                bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, new FriendsPacket { Friend1 = "cAnn", Friend2 = "cBob" }));
                // The label counts online friends over all friends, so cBob signed in as the only
                // friend reads 1/1.
                Master.Until(() => Client.Text(Friends + "Online") == "Friends (1/1)");
                Assert.Equal("1", Client.Text(Friends + "OnlineCount"));
                Assert.Equal("cBob", Client.Text(Friends + "List/cBob/Name"));
            }
            // Leaving bob's using block signs him out, so the count drops to 0/1, and signing in
            // again brings it back to 1/1.
            Master.Until(() => Client.Text(Friends + "Online") == "Friends (0/1)");
            using (Player.LogIn("cBob"))
                Master.Until(() => Client.Text(Friends + "Online") == "Friends (1/1)");
        }
    }

    [Fact]
    public void RequestsAreListedAndAcceptedOrDeclinedAndAFriendIsRemoved()
    {
        // cid listens for both the acceptance and the removal, so Pushed.Count reaches 2 only
        // after both have arrived.
        using (var cid = Player.LogIn("cCid").Listen(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED, MsgOperationCode.FRIENDS_REMOVE))
        using (var dan = Player.LogIn("cDan"))
        using (Client.LogIn("cAnn"))
        {
            cid.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_SEND_REQUEST, new FriendsPacket { Friend1 = "cCid", Friend2 = "cAnn" }));
            dan.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_SEND_REQUEST, new FriendsPacket { Friend1 = "cDan", Friend2 = "cAnn" }));
            Master.Until(() => Client.Text(Friends + "Requests") == "Requests (2)");
            Assert.Equal("2", Client.Text(Friends + "RequestsBadge/Count"));

            Client.Do("click " + Friends + "RequestList/cCid/Accept");
            // Accepting cCid moves him from the requests to the friend list: the requests count
            // goes from 2 to 1 and the friends label reads 1/1.
            Master.Until(() => Client.Text(Friends + "Requests") == "Requests (1)" && Client.Text(Friends + "Online") == "Friends (1/1)");
            Assert.Equal("cCid", Client.Text(Friends + "List/cCid/Name"));
            Client.Do("click " + Friends + "RequestList/cDan/Decline");
            Master.Until(() => !Client.Shown(Friends + "RequestList/cDan"));
            // COUNT comes back as a long, hence 0L. No row is left after one accept and one
            // decline, so accepting removes the request row too.
            Assert.Equal(0L, Master.Sql("SELECT COUNT(*) FROM requests"));
            Assert.Equal("Requests (0)", Client.Text(Friends + "Requests"));
            // At zero requests the badge is hidden rather than showing 0.
            Assert.False(Client.Shown(Friends + "RequestsBadge"));
            // A declined sender can ask again, and his row comes back.
            dan.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_SEND_REQUEST, new FriendsPacket { Friend1 = "cDan", Friend2 = "cAnn" }));
            Master.Until(() => Client.Shown(Friends + "RequestList/cDan") && Client.Text(Friends + "Requests") == "Requests (1)");

            // Clicking the friend's row opens his buttons, so Remove can be reached.
            Client.Do("click " + Friends + "List/cCid");
            Client.Do("click " + Friends + "List/cCid/Buttons/Remove");
            Master.Until(() => Client.Text(Friends + "Online") == "Friends (0/0)" && cid.Pushed.Count == 2);
            // Removal leaves no row in friends for the pair.
            Assert.Equal(0L, Master.Sql("SELECT COUNT(*) FROM friends"));
        }
    }

    [Fact]
    public void AnUnknownNameOrASecondRequestShowsTheMastersError()
    {
        Master.Sql("INSERT INTO users (username) VALUES ('cBob')");
        using (Client.LogIn("cAnn"))
        {
            AddByName("cNobody");
            Client.Answer("This user does not exist or has never played this game!", "Close");
            AddByName("cBob");
            // Waiting for the stored row makes the second add meet the first request, which gives
            // the duplicate error.
            Master.Until(() => (long)Master.Sql("SELECT COUNT(*) FROM requests") == 1);
            AddByName("cBob");
            Client.Answer("You already sent friend request or you are already friends!", "Close");
        }
    }

    /// <summary>
    /// Both cAnn and cBob are online here, so a count of 1 leaves the client's own name out of the
    /// list.
    /// </summary>
    [Fact]
    public void TheOnlinePlayersListShowsEachOtherPlayerWithAChallengeButton()
    {
        using (Player.LogIn("cBob"))
        using (Client.LogIn("cAnn"))
        {
            Client.Do("click " + Friends + "ShowOnline");
            Master.Until(() => Client.Shown(Friends + "OnlinePlayers/Window/List/cBob/Challenge"));
            Assert.Equal("(1)", Client.Text(Friends + "OnlinePlayers/Window/Count"));
            Assert.False(Client.Shown(Friends + "OnlinePlayers/Window/NoPlayers"));
            Client.Do("click " + Friends + "OnlinePlayers/Window/List/cBob/Challenge");
            Master.Until(() => Client.Shown(Client.Menu + "Challenge/Window"));
            Assert.Equal("Challenge cBob", Client.Text(Client.Menu + "Challenge/Window/Title"));
            // The challenge window is closed before the list it was opened from.
            Client.Do("click " + Client.Menu + "Challenge/Window/CloseButton");
            Client.Do("click " + Friends + "OnlinePlayers/Window/CloseButton");
        }
    }
}
