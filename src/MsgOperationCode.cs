/// <summary>
/// The project's own message codes, kept in 7..99 apart from the framework's codes.
/// </summary>
public static class MsgOperationCode
{
    /// <summary>
    /// Handlers are chosen by code alone. Each value here must therefore differ from every other
    /// one and from MatchmakingMessages, which use 30 to 34.
    /// </summary>
    public const short VERSION_CHECK = 7;
    public const short ELO_RATING_UPDATE = 8;
    public const short LEADERBOARD = 9;

    public const short FRIENDS_CHANGE_STATUS = 10;
    public const short FRIENDS_REQUEST_LIST = 11;
    public const short FRIENDS_REQUEST_INVITES = 12;
    public const short FRIENDS_SEND_REQUEST = 13;
    public const short FRIENDS_ACCEPT_REQUEST = 14;
    public const short FRIENDS_DECLINE_REQUEST = 15;
    public const short FRIENDS_REQUEST_ACCEPTED = 16;
    public const short FRIENDS_REMOVE = 17;
    public const short FRIENDS_CHALLENGE = 18;
    public const short FRIENDS_CHALLENGE_ACCEPT = 19;
    public const short FRIENDS_CHALLENGE_DECLINE = 20;
    public const short FRIENDS_PARTY_INVITE = 21;
    public const short FRIENDS_CHALLENGE_CANCEL = 22;
    public const short FRIENDS_REQUEST_ONLINE_USERS = 23;

    public const short LOBBY_KICK_MEMBER = 24;

    // Game server to its clients
    public const short GAME_SERVER_MESSAGE = 25;
    /// <summary>
    /// This is the highest code here. Codes 27 to 29 remain free below the matchmaker's codes.
    /// </summary>
    public const short GAME_SERVER_GAME_END = 26;
}
