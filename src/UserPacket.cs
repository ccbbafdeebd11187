/*
 * Wire packet for a username and its FriendStatus; the status travels as a 32-bit int after the
 * string, and the reader and writer must keep this order.
 */
using Barebones.Networking;

public class UserPacket : SerializablePacket
{
    public string Username { get; set; }
    public FriendStatus Status { get; set; }

    public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
    {
        Username = reader.ReadString();
        Status = (FriendStatus)reader.ReadInt32();
    }

    public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
    {
        writer.Write(Username);
        writer.Write((int)Status);
    }
}
