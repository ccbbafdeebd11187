/*
 * Tests lobbies on the shared master with the framework's lobby and matchmaker clients, running on
 * raw players' sockets. Create and Join block until their callbacks return a lobby, so a refused
 * request shows up as a timeout. The spawner is set to record spawns, so a test can check that a
 * fully ready lobby starts a game server with the lobby's settings.
 */
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using Xunit;

[Collection("master")]
public class LobbyTests
{
    public LobbyTests(Master master)
    {
        Master.ClearDatabase();
        Master.RecordSpawns();
    }

    /// <summary>
    /// Creates a Classic lobby owned by this player with the settings a spawn should carry: level
    /// 2, 9 holes, start hole 1, not random. The owner joins it, and the method waits for the
    /// joined lobby. If creation fails the callback leaves the lobby null and the wait times out.
    /// </summary>
    internal static JoinedLobby Create(Player owner)
    {
        JoinedLobby lobby = null;
        new MsfLobbiesClient(owner.Socket).CreateAndJoin("Classic", new Dictionary<string, string>
        {
            { MsfDictKeys.LobbyName, "Ann's lobby" }, { CustomSpawner.LEVEL, "2" }, { CustomSpawner.POCET_JAMIEK, "9" },
            { CustomSpawner.STARTHOLE, "1" }, { CustomSpawner.IS_RANDOM, "False" }, { CustomSpawner.TYPE, "Classic" }
        }, (joined, error) => lobby = joined);
        Master.Until(() => lobby != null);
        return lobby;
    }

    /// <summary>
    /// Joins by id and waits the same way, so a failed join ends in a timeout.
    /// </summary>
    internal static JoinedLobby Join(MsfLobbiesClient client, int id)
    {
        JoinedLobby lobby = null;
        client.JoinLobby(id, (joined, error) => lobby = joined);
        Master.Until(() => lobby != null);
        return lobby;
    }

    [Fact]
    public void PlayersFindJoinAndReadyUpAndTheLobbysGameIsSpawned()
    {
        using (var ann = Player.LogIn("Ann"))
        using (var ben = Player.LogIn("Ben"))
        {
            var lobby = Create(ann);
            List<GameInfoPacket> games = null;
            new MsfMatchmakerClient(ben.Socket).FindGames(found => games = found);
            Master.Until(() => games != null);
            // Only the one lobby was created, so matchmaking lists exactly one game.
            var listed = Assert.Single(games);
            Assert.Equal("Ann's lobby", listed.Name);

            var bens = new MsfLobbiesClient(ben.Socket);
            var joined = Join(bens, listed.Id);
            // The owner's copy of the lobby shows the new member once the join has reached it.
            Master.Until(() => lobby.Members.Count == 2);
            Assert.Equal("2", joined.Properties[CustomSpawner.LEVEL]);

            bool set = false;
            bens.SetMyProperties(new Dictionary<string, string> { { "ball", "red" } }, (ok, error) => set = ok);
            // Waits both for the setter's success and for the owner's copy to show the property.
            Master.Until(() => set && lobby.Members["Ben"].Properties.ContainsKey("ball"));

            lobby.SetReadyStatus(true);
            joined.SetReadyStatus(true);
            // Once every member is ready, one spawn is recorded with the lobby's level and hole
            // count.
            Master.Until(() => Master.Spawns().Count == 1);
            Assert.Equal("2", Master.Spawns()[0][CustomSpawner.LEVEL]);
            Assert.Equal("9", Master.Spawns()[0][CustomSpawner.POCET_JAMIEK]);
        }
    }

    [Fact]
    public void AKickIsBroadcastToTheMembersAndTheKickedOneLeaves()
    {
        // Both players listen, because the kick is broadcast to every member, not only the kicked
        // one.
        using (var ann = Player.LogIn("Ann").Listen(MsgOperationCode.LOBBY_KICK_MEMBER))
        using (var ben = Player.LogIn("Ben").Listen(MsgOperationCode.LOBBY_KICK_MEMBER))
        {
            var lobby = Create(ann);
            var joined = Join(new MsfLobbiesClient(ben.Socket), lobby.Id);
            Master.Until(() => lobby.Members.Count == 2);

            ann.Request(MessageHelper.Create(MsgOperationCode.LOBBY_KICK_MEMBER, new LobbyKickMemberPacket { LobbyID = lobby.Id, MemberName = "Ben" }));
            Master.Until(() => ann.Pushed.Count == 1 && ben.Pushed.Count == 1);
            Assert.Equal("Ben", ben.Received(MsgOperationCode.LOBBY_KICK_MEMBER, () => new LobbyKickMemberPacket())[0].MemberName);

            // The kick itself does not remove Ben; his client leaves, and the owner's copy drops
            // to one member.
            joined.Leave();
            Master.Until(() => lobby.Members.Count == 1);

            // An id that matches no lobby fails.
            ann.Request(MessageHelper.Create(MsgOperationCode.LOBBY_KICK_MEMBER, new LobbyKickMemberPacket { LobbyID = -5, MemberName = "Ben" }), out var status);
            Assert.Equal(ResponseStatus.Failed, status);
        }
    }
}
