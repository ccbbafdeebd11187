/*
 * Carries a spawned game server's registration to the master: its spawn id and code, machine, both
 * ports, and the match and queue type. The reader must take fields in the writer's order, with
 * both enums as int. A new field has to go in at the same place in both methods.
 */
using Barebones.Networking;

public class GameServerMatchDetailsPacket : SerializablePacket
{
    public int SpawnId;
    public string MachineId;
    public int AssignedPort;
    public string SpawnCode;
    public int GamePort;
    public MatchType Type;
    public QueueType QueueType;

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(SpawnId);
        writer.Write(MachineId);
        writer.Write(AssignedPort);
        writer.Write(SpawnCode);
        writer.Write(GamePort);
        writer.Write((int)Type);
        writer.Write((int)QueueType);
    }

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        SpawnId = reader.ReadInt32();
        MachineId = reader.ReadString();
        AssignedPort = reader.ReadInt32();
        SpawnCode = reader.ReadString();
        GamePort = reader.ReadInt32();
        Type = (MatchType)reader.ReadInt32();
        QueueType = (QueueType)reader.ReadInt32();
    }
}
