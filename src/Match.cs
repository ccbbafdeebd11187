using System.Collections.Generic;

/// <summary>
/// A match the matchmaker spawned a game server for: its players and, once the game server has
/// registered, where to reach it.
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

    public Match(int spawnId, List<MatchmakerPlayer> players)
    {
        SpawnId = spawnId;
        Players = players;
    }
}
