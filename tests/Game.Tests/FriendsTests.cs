/*
 * Tests the master's friends feature by sending its operation codes directly from raw players and
 * reading replies, pushed messages and the friends and requests tables. Requests, accepts,
 * declines and removals carry both names in one packet. The first name is the player who asked and
 * the second the one asked. Two tests lower the friends module's limits and restore them to 50 in
 * a finally block, since the module is shared by the collection.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.Networking;
using Xunit;

[Collection("master")]
public class FriendsTests
{
    /// <summary>
    /// Gives tests the shared FriendsModule, so they can lower its limits.
    /// </summary>
    private readonly Master master;

    public FriendsTests(Master master)
    {
        this.master = master;
        Master.ClearDatabase();
    }

    /// <summary>
    /// Builds a two-name packet. For accept and decline the first name is the one who sent the
    /// request, not the player answering it.
    /// </summary>
    private static IMessage Friends(short code, string from, string to)
    {
        return MessageHelper.Create(code, new FriendsPacket { Friend1 = from, Friend2 = to });
    }

    /// <summary>
    /// Reads a reply whose body is a plain list of names.
    /// </summary>
    private static List<string> Names(IIncommingMessage reply)
    {
        return new List<string>().FromBytes(reply.AsBytes());
    }

    /// <summary>
    /// Reads a reply whose body is a list of user packets with name and status.
    /// </summary>
    private static List<UserPacket> Users(IIncommingMessage reply)
    {
        return reply.DeserializeList(() => new UserPacket()).ToList();
    }

    [Fact]
    public void RequestThenAcceptMakesFriendsAndTellsBoth()
    {
        // Ann only needs to hear the acceptance. Ben hears both the incoming request and, on
        // accepting, a notice of his own.
        using (var ann = Player.LogIn("Ann").Listen(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED))
        using (var ben = Player.LogIn("Ben").Listen(MsgOperationCode.FRIENDS_SEND_REQUEST, MsgOperationCode.FRIENDS_REQUEST_ACCEPTED))
        {
            ann.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Ann", "Ben"));
            // The request reaches Ben as a push whose body is the sender's name.
            Master.Until(() => ben.Pushed.Count == 1);
            Assert.Equal("Ann", ben.Pushed[0].AsString());
            // Pending invites for Ben are listed by the sender's name.
            Assert.Equal(new[] { "Ann" }, Names(ben.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_REQUEST_INVITES, "Ben"))));

            ben.Request(Friends(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, "Ann", "Ben"));
            // After accepting, Ann has one push and Ben two: the earlier request and the
            // acceptance.
            Master.Until(() => ann.Pushed.Count == 1 && ben.Pushed.Count == 2);
            Assert.Equal("Ben", ann.Received(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED, () => new UserPacket())[0].Username);
            // Ben's acceptance notice describes Ann, who is logged in, so her status is Online.
            Assert.Equal(FriendStatus.Online, ben.Received(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED, () => new UserPacket())[0].Status);
            Assert.Equal(1L, Master.Sql("SELECT COUNT(*) FROM friends"));
            // Accepting stores one friends row and deletes the request row.
            Assert.Equal(0L, Master.Sql("SELECT COUNT(*) FROM requests"));

            var list = Users(ann.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_REQUEST_LIST, "Ann")));
            Assert.Equal("Ben Online", string.Join(",", list.Select(u => u.Username + " " + u.Status)));
        }
    }

    [Fact]
    public void RequestsToUnknownUsersTwiceOrPastTheLimitFail()
    {
        // Cid and Dan exist beforehand; Eve's row is created by her login.
        Master.Sql("INSERT INTO users (username) VALUES ('Cid'), ('Dan')");
        var friends = master.Module<FriendsModule>();
        using (var eve = Player.LogIn("Eve"))
        {
            // A target with no users row fails.
            eve.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Eve", "Nobody"), out var status);
            Assert.Equal(ResponseStatus.Failed, status);
            Assert.Equal("This user does not exist or has never played this game!",
                eve.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Eve", "Nobody"), out _).AsString());

            // The first request to Cid succeeds; repeating it is refused as a duplicate.
            eve.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Eve", "Cid"));
            Assert.Equal("You already sent friend request or you are already friends!",
                eve.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Eve", "Cid"), out _).AsString());

            // With Cid's request pending, a limit of 1 is already reached, so the request to Dan
            // is refused.
            friends.maxRequests = 1;
            try
            {
                Assert.Equal("You can't send friend request, because you reached maximum sent friend requests",
                    eve.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Eve", "Dan"), out status).AsString());
                Assert.Equal(ResponseStatus.Failed, status);
            }
            finally
            {
                friends.maxRequests = 50;
            }
            // Only the request to Cid was stored; the refused one left no row.
            Assert.Equal(1L, Master.Sql("SELECT COUNT(*) FROM requests"));
        }
    }

    [Fact]
    public void AcceptPastTheFriendLimitFailsAndKeepsTheRequest()
    {
        Master.Sql("INSERT INTO users (username) VALUES ('Fay'), ('Gus'), ('Hal')");
        // Gus already has one friend, Hal.
        Master.Sql("INSERT INTO friends SELECT a.id, b.id FROM users a, users b WHERE a.username = 'Gus' AND b.username = 'Hal'");
        // Fay's request to Gus waits to be accepted.
        Master.Sql("INSERT INTO requests SELECT a.id, b.id FROM users a, users b WHERE a.username = 'Fay' AND b.username = 'Gus'");
        var friends = master.Module<FriendsModule>();
        // With a limit of 1, accepting Fay would give Gus a second friend.
        friends.maxFriends = 1;
        try
        {
            using (var gus = Player.LogIn("Gus"))
                Assert.Equal("You can't accept friend request, because you reached maximum added friends",
                    gus.Request(Friends(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, "Fay", "Gus"), out _).AsString());
        }
        finally
        {
            friends.maxFriends = 50;
        }
        // The refused accept leaves Fay's request in place.
        Assert.Equal(1L, Master.Sql("SELECT COUNT(*) FROM requests"));
    }

    [Fact]
    public void DeclineDropsTheRequestAndRemoveDropsTheFriendAndTellsThem()
    {
        Master.Sql("INSERT INTO users (username) VALUES ('Ivy'), ('Jon'), ('Kim')");
        // Kim has a pending request to Ivy, and Ivy and Jon are already friends.
        Master.Sql("INSERT INTO requests SELECT a.id, b.id FROM users a, users b WHERE a.username = 'Kim' AND b.username = 'Ivy'");
        Master.Sql("INSERT INTO friends SELECT a.id, b.id FROM users a, users b WHERE a.username = 'Ivy' AND b.username = 'Jon'");
        using (var ivy = Player.LogIn("Ivy"))
        using (var jon = Player.LogIn("Jon").Listen(MsgOperationCode.FRIENDS_REMOVE))
        {
            // Declining uses Kim as the first name because Kim sent the request.
            ivy.Request(Friends(MsgOperationCode.FRIENDS_DECLINE_REQUEST, "Kim", "Ivy"));
            Assert.Equal(0L, Master.Sql("SELECT COUNT(*) FROM requests"));

            // Removing a friend pushes the remover's name to the friend who was removed.
            ivy.Request(Friends(MsgOperationCode.FRIENDS_REMOVE, "Ivy", "Jon"));
            Master.Until(() => jon.Pushed.Count == 1);
            Assert.Equal("Ivy", jon.Pushed[0].AsString());
            Assert.Equal(0L, Master.Sql("SELECT COUNT(*) FROM friends"));
        }
    }

    [Fact]
    public void AcceptingARequestOfAFriendAnswersThatTheyAreFriends()
    {
        using (var ann = Player.LogIn("Ann"))
        using (var ben = Player.LogIn("Ben"))
        {
            // Both players send requests to each other before one is accepted.
            ann.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Ann", "Ben"));
            ben.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Ben", "Ann"));
            ben.Request(Friends(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, "Ann", "Ben"));
            // Ann's own pending request from Ben is still there, but accepting it is refused
            // because they are now friends.
            Assert.Equal("You are already friends!",
                ann.Request(Friends(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, "Ben", "Ann"), out var status).AsString());
            Assert.Equal(ResponseStatus.Failed, status);

            ann.Request(Friends(MsgOperationCode.FRIENDS_SEND_REQUEST, "Ann", "Ben"));
            // A fresh request between friends can be sent, but accepting it is refused, and the
            // pair keeps a single friends row.
            Assert.Equal("You are already friends!",
                ben.Request(Friends(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, "Ann", "Ben"), out status).AsString());
            Assert.Equal(ResponseStatus.Failed, status);
            Assert.Equal(1L, Master.Sql("SELECT COUNT(*) FROM friends"));
        }
    }

    [Fact]
    public void FriendsHearOfLoginStatusChangesAndLogout()
    {
        Master.Sql("INSERT INTO users (username) VALUES ('Lea'), ('Max')");
        Master.Sql("INSERT INTO friends SELECT a.id, b.id FROM users a, users b WHERE a.username = 'Lea' AND b.username = 'Max'");
        using (var lea = Player.LogIn("Lea").Listen(MsgOperationCode.FRIENDS_CHANGE_STATUS))
        {
            // Not in a using block, so it can be disposed midway and Lea can hear the logout.
            var max = Player.LogIn("Max");
            max.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHANGE_STATUS, new UserPacket { Username = "Max", Status = FriendStatus.InGame }));
            max.Dispose();
            // Lea should hear three changes in order: Max's login as Online, his switch to InGame,
            // and his disconnect as Offline.
            Master.Until(() => lea.Pushed.Count == 3);
            Assert.Equal(new[] { "Max Online", "Max InGame", "Max Offline" },
                lea.Received(MsgOperationCode.FRIENDS_CHANGE_STATUS, () => new UserPacket()).Select(u => u.Username + " " + u.Status));
        }
    }

    [Fact]
    public void OnlineUsersListsOthersWhoAreOnline()
    {
        using (var nia = Player.LogIn("Nia"))
        using (var oto = Player.LogIn("Oto"))
        using (var pia = Player.LogIn("Pia"))
        {
            // Pia sets herself Away, so she is expected to drop out of the online list.
            pia.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHANGE_STATUS, new UserPacket { Username = "Pia", Status = FriendStatus.Away }));
            var online = Users(nia.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_REQUEST_ONLINE_USERS, "Nia")));
            // The caller is left out of its own list, and Pia is Away, so only Oto remains.
            Assert.Equal(new[] { "Oto" }, online.Select(u => u.Username));
        }
    }

    [Fact]
    public void LobbyInvitesAndChallengesReachOnlineUsersOnly()
    {
        using (var rob = Player.LogIn("Rob"))
        using (var sue = Player.LogIn("Sue").Listen(MsgOperationCode.FRIENDS_PARTY_INVITE, MsgOperationCode.FRIENDS_CHALLENGE, MsgOperationCode.FRIENDS_CHALLENGE_CANCEL))
        {
            // Invites and challenges are forwarded to the named user as pushes carrying the same
            // packet.
            rob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_PARTY_INVITE, new LobbyInvitePacket { UserFrom = "Rob", UserTo = "Sue", LobbyID = 4, LobbyName = "Rob's" }));
            rob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE, new ChallengePacket { UserFrom = "Rob", UserTo = "Sue", MapIndex = 1 }));
            rob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, new ChallengePacket { UserFrom = "Rob", UserTo = "Sue" }));
            Master.Until(() => sue.Pushed.Count == 3);
            Assert.Equal(4, sue.Received(MsgOperationCode.FRIENDS_PARTY_INVITE, () => new LobbyInvitePacket())[0].LobbyID);
            Assert.Equal(1, sue.Received(MsgOperationCode.FRIENDS_CHALLENGE, () => new ChallengePacket())[0].MapIndex);
            Assert.Equal("Rob", sue.Received(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, () => new ChallengePacket())[0].UserFrom);

            // A challenge to a user who is not logged in fails with this message.
            Assert.Equal("User is not logged in",
                rob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_CHALLENGE, new ChallengePacket { UserFrom = "Rob", UserTo = "Tom" }), out var status).AsString());
            Assert.Equal(ResponseStatus.Failed, status);
        }
    }
}
