/*
 * Checks how a list of leaderboard packets is written to bytes and read back. It then checks the
 * three boards the master returns for a caller. The first class needs no master: it serialises
 * three boards, wraps the bytes as an incoming message and reads them back. The second class seeds
 * twelve players and asks the live master for the LEADERBOARD reply.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.Networking;
using Xunit;

public class LeaderboardPacketTests
{
    [Fact]
    public void ThreeBoardsWrittenAsTheRatingModuleSendsThemReadBackAsStatisticsReadsThem()
    {
        // Three shapes: a board with top players and an own row, a board with top players only,
        // and an empty board.
        var boards = new List<LeaderboardPacket>
        {
            new LeaderboardPacket { topPlayers = { new LeaderboardPlayer(1, "ann", 1200), new LeaderboardPlayer(2, "bob", 1100) },
                localPlayer = new LeaderboardPlayer(57, "me", 800) },
            new LeaderboardPacket { topPlayers = { new LeaderboardPlayer(1, "bob", 1300) } },
            new LeaderboardPacket()
        };

        // The packets are written as one byte array for the whole list, the same form the reply
        // body takes.
        byte[] data = boards.Select(l => l as ISerializablePacket).ToBytes();
        // Wraps the bytes as if they had arrived under LEADERBOARD with no peer, so the list
        // reader can be used as on a real reply.
        var response = new IncommingMessage(MsgOperationCode.LEADERBOARD, data, null);
        var read = response.DeserializeList<LeaderboardPacket>(() => new LeaderboardPacket()).ToList();

        Assert.Equal(3, read.Count);
        Assert.Equal(new[] { "1 ann 1200", "2 bob 1100" }, read[0].topPlayers.Select(p => $"{p.Position} {p.Username} {p.Rating}"));
        Assert.Equal("57 me 800", $"{read[0].localPlayer.Position} {read[0].localPlayer.Username} {read[0].localPlayer.Rating}");
        Assert.Equal("bob", read[1].topPlayers.Single().Username);
        // A board written without an own row reads back with an own-row object whose name is null.
        Assert.Null(read[1].localPlayer.Username);
        Assert.Empty(read[2].topPlayers);
    }
}

[Collection("master")]
public class LeaderboardTests
{
    public LeaderboardTests(Master master)
    {
        Master.ClearDatabase();
    }

    [Fact]
    public void TheThreeBoardsHoldTheTopTenAndTheCallersOwnRank()
    {
        // elo1 = 2000 - 10i, so p1 has 1990 and ranks first while p12 has 1880 and ranks last.
        // elo9 = 1000 + i, so p12, at 1012, ranks first.
        for (int i = 1; i <= 12; i++)
            Master.Sql("INSERT INTO users SET username = @name, elo1 = @elo, elo9 = @elo9", ("@name", "p" + i), ("@elo", 2000 - i * 10), ("@elo9", 1000 + i));
        using (var caller = Player.LogIn("p12"))
        {
            var reply = caller.Request(MessageHelper.Create(MsgOperationCode.LEADERBOARD, "p12"));
            var boards = reply.DeserializeList<LeaderboardPacket>(() => new LeaderboardPacket()).ToList();

            Assert.Equal(3, boards.Count);
            // The first board holds exactly the ten best, p1 to p10, in order.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => $"{i} p{i} {2000 - i * 10}"), boards[0].topPlayers.Select(p => $"{p.Position} {p.Username} {p.Rating}"));
            // The caller ranks twelfth, outside the ten, and still appears as the own row.
            Assert.Equal("12 p12 1880", $"{boards[0].localPlayer.Position} {boards[0].localPlayer.Username} {boards[0].localPlayer.Rating}");
            Assert.Equal("p12", boards[1].topPlayers[0].Username);
            // On the second board the caller is first, both in the top list and in the own row.
            Assert.Equal(1, boards[1].localPlayer.Position);
            // The third board also stops at ten rows and still carries the caller's own row.
            Assert.Equal(10, boards[2].topPlayers.Count);
            Assert.Equal("p12", boards[2].localPlayer.Username);
        }
    }
}
