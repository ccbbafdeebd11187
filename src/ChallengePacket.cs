/*
 * Carries a challenge between two users: sender, recipient, map and hole indexes, PocetJamiek and
 * a random flag, sent over Barebones networking.
 */
using Barebones.Networking;
using UnityEngine;

public class ChallengePacket : SerializablePacket
{
    public string UserFrom;
    public string UserTo;
    public int MapIndex;
    public int HoleIndex;
    public int PocetJamiek;
    public bool IsRandom;

    /// <summary>
    /// Fields are read in the same order ToBinaryWriter writes them; reordering either side alone
    /// corrupts every field after the change.
    /// </summary>
    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        UserFrom = reader.ReadString();
        UserTo = reader.ReadString();
        MapIndex = reader.ReadInt32();
        HoleIndex = reader.ReadInt32();
        PocetJamiek = reader.ReadInt32();
        IsRandom = reader.ReadBoolean();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(UserFrom);
        writer.Write(UserTo);
        writer.Write(MapIndex);
        writer.Write(HoleIndex);
        writer.Write(PocetJamiek);
        writer.Write(IsRandom);
    }
}
