/// <summary>
/// Matchmaker message codes, sent as short; they follow MsgOperationCode's range.
/// </summary>
public enum MatchmakingMessages
{
    RequestStartGame = 30,
    RequestLeaveQueue = 31,
    NotifyGameServerDetails = 32,
    NotifyOfGameCompletion = 33,
    RequestPlayersPerMatch = 34
}
