/// <summary>
/// Keys of the spawn options the master gives a game server (and of lobby properties); the game
/// server reads them back from its spawn arguments.
/// </summary>
public static class CustomSpawner
{
    public const string TYPE = "Type";
    public const string IS_RANDOM = "IsRandom";
    public const string POCET_JAMIEK = "PocetJamiek";
    public const string STARTHOLE = "StartHole";
    public const string LEVEL = "Level";
    public const string QUEUE_TYPE = "QueueType";
}
