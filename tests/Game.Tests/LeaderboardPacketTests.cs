using System.Collections.Generic;
using System.Linq;
using Barebones.Networking;
using Xunit;

public class LeaderboardPacketTests
{
    [Fact]
    public void ThreeBoardsWrittenAsTheRatingModuleSendsThemReadBackAsStatisticsReadsThem()
    {
        var boards = new List<LeaderboardPacket>
        {
            new LeaderboardPacket { topPlayers = { new LeaderboardPlayer(1, "ann", 1200), new LeaderboardPlayer(2, "bob", 1100) },
                localPlayer = new LeaderboardPlayer(57, "me", 800) },
            new LeaderboardPacket { topPlayers = { new LeaderboardPlayer(1, "bob", 1300) } },
            new LeaderboardPacket()
        };

        byte[] data = boards.Select(l => l as ISerializablePacket).ToBytes();
        var response = new IncommingMessage(9, data, null);
        var read = response.DeserializeList<LeaderboardPacket>(() => new LeaderboardPacket()).ToList();

        Assert.Equal(3, read.Count);
        Assert.Equal(new[] { "1 ann 1200", "2 bob 1100" }, read[0].topPlayers.Select(p => $"{p.Position} {p.Username} {p.Rating}"));
        Assert.Equal("57 me 800", $"{read[0].localPlayer.Position} {read[0].localPlayer.Username} {read[0].localPlayer.Rating}");
        Assert.Equal("bob", read[1].topPlayers.Single().Username);
        Assert.Null(read[1].localPlayer.Username);
        Assert.Empty(read[2].topPlayers);
    }
}
