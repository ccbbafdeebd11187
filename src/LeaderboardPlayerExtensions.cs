/*
 * Puts leaderboard rows on the wire for packets. A row is Position, Username and Rating in that
 * order. A list is its count followed by that many rows, so writer and reader agree only while
 * both keep this layout.
 */
using System.Collections.Generic;
using Barebones.Networking;

/// <summary>
/// Reads and writes LeaderboardPlayer entries and lists of them; a null Username comes back as
/// null.
/// </summary>
public static class LeaderboardPlayerExtensions
{
    public static void Write(this EndianBinaryWriter writer, LeaderboardPlayer player)
    {
        writer.Write(player.Position);
        writer.Write(player.Username);
        writer.Write(player.Rating);
    }

    public static LeaderboardPlayer ReadLeaderboardPlayer(this EndianBinaryReader reader)
    {
        return new LeaderboardPlayer(reader.ReadInt32(), reader.ReadString(), reader.ReadInt32());
    }

    public static void WriteList(this EndianBinaryWriter writer, List<LeaderboardPlayer> players)
    {
        writer.Write(players.Count);
        foreach (var player in players)
            writer.Write(player);
    }

    public static List<LeaderboardPlayer> ReadList(this EndianBinaryReader reader)
    {
        // An empty list is written as count 0 and read back as an empty list.
        var count = reader.ReadInt32();
        var players = new List<LeaderboardPlayer>(count);
        for (int i = 0; i < count; i++)
            players.Add(reader.ReadLeaderboardPlayer());
        return players;
    }
}
