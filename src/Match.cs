using System.Collections.Generic;
using Barebones.Networking;

/// <summary>
/// A match the matchmaker spawned a game server for: its players, the spawn code the game server
/// registers with and, once it has registered, its connection and where to reach it.
/// </summary>
public class Match
{
    public int SpawnId;
    public List<MatchmakerPlayer> Players;
    public int AssignedPort;
    public string MachineId;
    public string SpawnCode;
    public int GamePort;
    public MatchType Type;
    public QueueType QueueType;
    public IPeer GameServerPeer;

    public Match(int spawnId, List<MatchmakerPlayer> players)
    {
        SpawnId = spawnId;
        Players = players;
    }
}
