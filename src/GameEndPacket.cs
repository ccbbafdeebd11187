/*
 * Carries the result of a finished game, a success flag, the winner's name and a message, across
 * the network as binary.
 */
using Barebones.MasterServer;
using Barebones.Networking;

public class GameEndPacket : SerializablePacket
{
    public bool Success;

    public string Winner;

    public string Message;

    public GameEndPacket()
    {
    }

    /// <summary>
    /// Fields are written in the same order FromBinaryReader reads them, because the format has no
    /// field tags.
    /// </summary>
    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(Success);
        writer.Write(Winner);
        writer.Write(Message);
    }

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        Success = reader.ReadBoolean();
        Winner = reader.ReadString();
        Message = reader.ReadString();
    }
}
