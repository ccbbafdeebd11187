/// <summary>
/// The ranked queues; parsed from their names and sent to game servers as int.
/// </summary>
public enum QueueType
{
    OneHole,
    NineHoles,
    EighteenHoles
}
