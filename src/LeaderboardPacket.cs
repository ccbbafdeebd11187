/*
 * Packet that carries the top leaderboard entries plus the local player's own entry, serialized
 * through list and LeaderboardPlayer helpers on the reader and writer.
 */
using System.Collections.Generic;
using Barebones.Networking;

public class LeaderboardPacket : SerializablePacket
{
    public List<LeaderboardPlayer> topPlayers = new List<LeaderboardPlayer>();
    public LeaderboardPlayer localPlayer = new LeaderboardPlayer();

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        // The list is read first and the single entry second, mirroring ToBinaryWriter.
        topPlayers = reader.ReadList();
        localPlayer = reader.ReadLeaderboardPlayer();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.WriteList(topPlayers);
        writer.Write(localPlayer);
    }
}
