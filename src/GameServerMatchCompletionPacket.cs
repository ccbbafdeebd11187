/*
 * Packet that reports a spawned match's id, whether it succeeded, and its winner.
 */
using Barebones.Networking;

public class GameServerMatchCompletionPacket : SerializablePacket
{
    public int SpawnId;
    public bool Success;
    public string Winner;

	public override void ToBinaryWriter(EndianBinaryWriter writer)
	{
		writer.Write(SpawnId);
		writer.Write(Success);
		writer.Write(Winner);
	}

	/// <summary>
	/// Fields are read in exactly the order ToBinaryWriter writes them: SpawnId, Success, Winner.
	/// </summary>
	public override void FromBinaryReader(EndianBinaryReader reader)
	{
		SpawnId = reader.ReadInt32();
		Success = reader.ReadBoolean();
		Winner = reader.ReadString();
	}
}
