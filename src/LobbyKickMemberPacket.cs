/*
 * Names one member to remove from a lobby given by id. It is written and read as LobbyID then
 * MemberName.
 */
using Barebones.Networking;

public class LobbyKickMemberPacket : SerializablePacket
{
    public int LobbyID;
    public string MemberName;

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(LobbyID);
        writer.Write(MemberName);
    }

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        LobbyID = reader.ReadInt32();
        MemberName = reader.ReadString();
    }
}
