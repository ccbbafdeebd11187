/*
 * Carries one player's stored ratings, game counts and admin flag between the database, the master
 * server and the client, serialised as a fixed sequence of binary fields.
 */
using UnityEngine;
using Barebones.Logging;
using Barebones.MasterServer;
using MySql.Data.MySqlClient;
using Barebones.Networking;

public class EloRatingPacket : SerializablePacket {
    public string Username;
    public int Elo1;
    public int Elo9;
    public int Elo18;
    public int TotalGames;
    public int WonGames;
    public bool IsAdmin;

    public EloRatingPacket() {
    }

    /// <summary>
    /// Reads fields in exactly the order ToBinaryWriter writes them, so a field added or moved in
    /// one method must change the other the same way.
    /// </summary>
    public override void FromBinaryReader(EndianBinaryReader reader) {
        Username = reader.ReadString();
        Elo1 = reader.ReadInt32();
        Elo9 = reader.ReadInt32();
        Elo18 = reader.ReadInt32();
        TotalGames = reader.ReadInt32();
        WonGames = reader.ReadInt32();
        IsAdmin = reader.ReadBoolean();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer) {
        writer.Write(Username);
        writer.Write(Elo1);
        writer.Write(Elo9);
        writer.Write(Elo18);
        writer.Write(TotalGames);
        writer.Write(WonGames);
        writer.Write(IsAdmin);
    }

    public override string ToString() {
        return string.Format("User: {0}, elo1: {1}, elo9: {2}, elo18: {3}, total games: {4}, won games: {5}, isAdmin: {6}", 
            Username, Elo1, Elo9, Elo18, TotalGames, WonGames, IsAdmin);
    }
}
