/*
 * These tests cover lobbies: the client creates or joins them through its menu while raw Players
 * join with their own MsfLobbiesClient on their sockets. The tests read lobby state both from the
 * client's scene, where each member is an object under SpawnPoints/SpotN named after them, and
 * from another member's JoinedLobby. Before each test the constructor empties the database,
 * records spawns and befriends cAnn and cBob. The five tests cover ready, kick, invite and leave
 * from both sides, the game list, spot reuse and adding a friend from the lobby.
 */
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using Xunit;

/// <summary>Lobbies from the client's game list, its create window and the lobby panel; the other member is a raw player.</summary>
[Collection("master")]
public class ClientLobbyTests
{
    private const string Lobby = Client.Menu + "LobbyPanel/";

    public ClientLobbyTests(Master master)
    {
        Master.ClearDatabase();
        Master.RecordSpawns();
        Client.Befriend("cAnn", "cBob");
    }

    /// <summary>
    /// The join callback sets the lobby only on success. A failed join leaves it null, so the wait
    /// goes on.
    /// </summary>
    private static JoinedLobby Join(Player bob, int id)
    {
        JoinedLobby lobby = null;
        new MsfLobbiesClient(bob.Socket).JoinLobby(id, (joined, error) => lobby = joined);
        Master.Until(() => lobby != null);
        return lobby;
    }

    [Fact]
    public void TheClientsLobbyShowsItsMembersReadiesKicksInvitesAndIsLeft()
    {
        using (var bob = Player.LogIn("cBob").Listen(MsgOperationCode.LOBBY_KICK_MEMBER, MsgOperationCode.FRIENDS_PARTY_INVITE))
        using (Client.LogIn("cAnn"))
        {
            Client.Do("click " + Client.Menu + "MainPanel/Play");
            Client.Do("click " + Client.Menu + "PlayPanel/Games/Create");
            Client.Do("type " + Client.Menu + "CreateLobby/Window/Name clobby");
            Client.Do("click " + Client.Menu + "CreateLobby/Window/Create");
            Master.Until(() => Client.Shown(Lobby + "LobbyName") && Client.Text(Lobby + "LobbyName") == "clobby");
            // The client's own player sits at Spot5, and a Master child marks whoever created the
            // lobby; here that is cAnn.
            Assert.True(Client.Shown("SpawnPoints/Spot5/cAnn/Master"));

            // Bob joins by the id of the lobby the client itself just joined.
            var bobs = Join(bob, Msf.Client.Lobbies.LastJoinedLobby.Id);
            // Other members fill spots from Spot0, whoever created the lobby.
            Master.Until(() => Client.Shown("SpawnPoints/Spot0/cBob"));
            Assert.Equal("cBob joined the lobby", Client.Text(Lobby + "Chat/Messages"));
            // With only the name typed, the created lobby carries the scene Level0_Hole1, 18 holes
            // and IS_RANDOM False, as bob sees them.
            Assert.Equal("Level0_Hole1 18 False", bobs.Properties[MsfDictKeys.SceneName] + " " + bobs.Properties[CustomSpawner.POCET_JAMIEK] + " " + bobs.Properties[CustomSpawner.IS_RANDOM]);
            Client.Do("click " + Lobby + "Ready");
            // The client's Ready click shows in bob's own copy of the lobby.
            Master.Until(() => bobs.Members["cAnn"].IsReady);

            Client.Do("click SpawnPoints/Spot0/cBob/Popup/Kick");
            Master.Until(() => bob.Pushed.Count == 1);
            // The kick reaches bob as a LOBBY_KICK_MEMBER push naming cBob.
            Assert.Equal("cBob", bob.Received(MsgOperationCode.LOBBY_KICK_MEMBER, () => new LobbyKickMemberPacket())[0].MemberName);
            // Bob leaves on his side after the kick push, and the client then drops his spot.
            bobs.Leave();
            Master.Until(() => !Client.Shown("SpawnPoints/Spot0/cBob"));

            Client.Do("click " + Client.Menu + "Friends/List/cBob");
            Client.Do("click " + Client.Menu + "Friends/List/cBob/Buttons/Invite");
            Master.Until(() => bob.Pushed.Count == 2);
            // The invite pushed to bob carries the lobby's name.
            Assert.Equal("clobby", bob.Received(MsgOperationCode.FRIENDS_PARTY_INVITE, () => new LobbyInvitePacket())[0].LobbyName);

            Client.Do("click " + Lobby + "BackButton");
            Master.Until(() => Client.Shown(Client.Menu + "PlayPanel") && !Client.Shown(Client.Menu + "LobbyPanel"));
            // The back button takes the client to the play panel and leaves the lobby.
            Assert.True(Msf.Client.Lobbies.LastJoinedLobby.HasLeft);
        }
    }

    [Fact]
    public void AListedLobbyIsJoinedAndAKickSendsTheClientOutAndAnInviteBringsItBack()
    {
        using (var bob = Player.LogIn("cBob"))
        using (Client.LogIn("cAnn"))
        {
            JoinedLobby lobby = null;
            bool set = false;
            var bobs = new MsfLobbiesClient(bob.Socket);
            bobs.CreateAndJoin("Classic", new Dictionary<string, string>
            {
                { MsfDictKeys.LobbyName, "blobby" }, { CustomSpawner.LEVEL, "2" }, { CustomSpawner.IS_RANDOM, "True" }
            }, (joined, error) => lobby = joined);
            Master.Until(() => lobby != null);
            // The wait on set makes bob's ball and trail properties settled before the client
            // lists and joins his lobby.
            bobs.SetMyProperties(new Dictionary<string, string> { { LobbyInfo.BALL_INDEX_PROPERTY, "0" }, { LobbyInfo.TRAIL_INDEX_PROPERTY, "0" } }, (ok, error) => set = ok);
            Master.Until(() => set);

            Client.Do("click " + Client.Menu + "MainPanel/Play");
            Master.Until(() => Client.Shown(Client.Menu + "PlayPanel/Games/List/blobby"));
            // Bob alone in a lobby of six reads 1/6.
            Assert.Equal("1/6", Client.Text(Client.Menu + "PlayPanel/Games/List/blobby/Players"));
            Client.Do("click " + Client.Menu + "PlayPanel/Games/List/blobby/Join");
            // Here bob created the lobby, so he has the Master marker at Spot0, while the client
            // still takes Spot5.
            Master.Until(() => Client.Shown("SpawnPoints/Spot0/cBob/Master") && Client.Shown("SpawnPoints/Spot5/cAnn"));
            Assert.Equal("blobby", Client.Text(Lobby + "LobbyName"));

            // Bob, the lobby's creator, kicks cAnn; the client shows a dialog and returns to the
            // play panel, and bob's copy drops to one member.
            bob.Request(MessageHelper.Create(MsgOperationCode.LOBBY_KICK_MEMBER, new LobbyKickMemberPacket { LobbyID = lobby.Id, MemberName = "cAnn" }));
            Client.Answer("You have been kicked from lobby", "Ok");
            Master.Until(() => lobby.Members.Count == 1 && Client.Shown(Client.Menu + "PlayPanel"));
            Assert.False(Client.Shown(Client.Menu + "LobbyPanel"));

            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_PARTY_INVITE,
                new LobbyInvitePacket { UserFrom = "cBob", UserTo = "cAnn", LobbyID = lobby.Id, LobbyName = "blobby" }));
            Master.Until(() => Client.Shown("Canvas/Popup/Lobby"));
            Assert.Equal("blobby", Client.Text("Canvas/Popup/Lobby/Name"));
            // Accepting the popup joins the lobby named by the invite's LobbyID, so the member
            // count returns to 2.
            Client.Do("click Canvas/Popup/Accept");
            Master.Until(() => lobby.Members.Count == 2 && Client.Shown(Client.Menu + "LobbyPanel"));
            Client.Do("click " + Lobby + "BackButton");
            Master.Until(() => lobby.Members.Count == 1);
        }
    }

    [Fact]
    public void TheGameListOpenedOfflineFillsOnceTheClientIsOnline()
    {
        using (var bob = Player.LogIn("cBob"))
        {
            JoinedLobby lobby = null;
            new MsfLobbiesClient(bob.Socket).CreateAndJoin("Classic", new Dictionary<string, string>
            {
                { MsfDictKeys.LobbyName, "glob" }, { CustomSpawner.LEVEL, "0" }, { CustomSpawner.IS_RANDOM, "False" }
            }, (joined, error) => lobby = joined);
            Master.Until(() => lobby != null);
            // Offline starts the client against no master only on the first build. Otherwise it
            // relies on the previous test's Dispose having left the client offline.
            Client.Offline();
            Client.Do("click " + Client.Menu + "MainPanel/Play");
            // Opening the game list offline brings up this dialog instead of a list.
            Client.Answer("No connection!", "Close");
            // Letting a few frames pass closes the dialog before signing in.
            Master.Frames(3);
            using (Client.LogIn("cAnn"))
            {
                // No second click on Play is needed: the list opened while offline fills with
                // bob's lobby once the client is online.
                Master.Until(() => Client.Shown(Client.Menu + "PlayPanel/Games/List/glob"));
                Client.Do("click " + Client.Menu + "PlayPanel/BackButton");
            }
        }
    }

    [Fact]
    public void AfterARejoinByInviteALeavingMemberGoesAndTheNextTakesHisFreedSpot()
    {
        using (var bob = Player.LogIn("cBob"))
        using (var cid = Player.LogIn("cCid"))
        using (var dan = Player.LogIn("cDan"))
        using (Client.LogIn("cAnn"))
        {
            Client.Do("click " + Client.Menu + "MainPanel/Play");
            Client.Do("click " + Client.Menu + "PlayPanel/Games/Create");
            Client.Do("click " + Client.Menu + "CreateLobby/Window/Create");
            Master.Until(() => Client.Shown(Lobby + "LobbyName") && Msf.Client.Lobbies.LastJoinedLobby != null);
            var joined = Msf.Client.Lobbies.LastJoinedLobby;
            int id = joined.Id;
            var bobs = Join(bob, id);
            Join(cid, id);
            // With cAnn at Spot5, bob and cid take Spot0 and Spot1 in the order they joined.
            Master.Until(() => Client.Shown("SpawnPoints/Spot0/cBob") && Client.Shown("SpawnPoints/Spot1/cCid"));

            bob.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_PARTY_INVITE,
                new LobbyInvitePacket { UserFrom = "cBob", UserTo = "cAnn", LobbyID = id, LobbyName = "cAnn" }));
            Master.Until(() => Client.Shown("Canvas/Popup/Lobby"));
            Client.Do("click Canvas/Popup/Accept");
            // Accepting an invite to the lobby the client is already in rejoins it, which gives a
            // new JoinedLobby object; the frames after that let the rejoin settle.
            Master.Until(() => Msf.Client.Lobbies.LastJoinedLobby != joined);
            Master.Frames(3);

            // Once bob leaves, Spot0 is free, so dan takes Spot0 rather than Spot2 while cid stays
            // at Spot1.
            bobs.Leave();
            Master.Until(() => !Client.Shown("SpawnPoints/Spot0/cBob"));
            Join(dan, id);
            Master.Until(() => Client.Shown("SpawnPoints/Spot0/cDan"));
            Assert.True(Client.Shown("SpawnPoints/Spot1/cCid"));
            Client.Do("click " + Lobby + "BackButton");
        }
    }

    [Fact]
    public void AMemberAddedAsAFriendInTheLobbyJoinsTheFriendsListAndLosesTheAddButton()
    {
        using (var cid = Player.LogIn("cCid").Listen(MsgOperationCode.FRIENDS_SEND_REQUEST))
        using (Client.LogIn("cAnn"))
        {
            Client.Do("click " + Client.Menu + "MainPanel/Play");
            Client.Do("click " + Client.Menu + "PlayPanel/Games/Create");
            Client.Do("click " + Client.Menu + "CreateLobby/Window/Create");
            Master.Until(() => Client.Shown(Lobby + "LobbyName") && Msf.Client.Lobbies.LastJoinedLobby != null);
            Join(cid, Msf.Client.Lobbies.LastJoinedLobby.Id);
            Master.Until(() => Client.Shown("SpawnPoints/Spot0/cCid"));

            Client.Do("click SpawnPoints/Spot0/cCid/Popup/AddFriend");
            Master.Until(() => cid.Pushed.Count == 1);
            cid.Request(MessageHelper.Create(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, new FriendsPacket { Friend1 = "cAnn", Friend2 = "cCid" }));
            // cBob became cAnn's friend in the constructor but is not signed in, so with cCid
            // online the label reads 1/2.
            Master.Until(() => Client.Text(Client.Menu + "Friends/Online") == "Friends (1/2)");
            Assert.Equal("cCid", Client.Text(Client.Menu + "Friends/List/cCid/Name"));
            var addFriend = Commands.Find("SpawnPoints/Spot0/cCid/Popup/AddFriend").GetComponent<OnPointerUp>();
            // Once cCid is a friend, the AddFriend sprite takes the component's disabledColor.
            Assert.Equal(addFriend.disabledColor, addFriend.GetComponent<UnityEngine.SpriteRenderer>().color);
            Client.Do("click " + Lobby + "BackButton");
        }
    }
}
