/// <summary>
/// Lists the kinds of match, the connection steps that a player client and a game server each go
/// through with the master server, and how a friend appears to others.
/// </summary>
public enum MatchType
{
    /// <summary>
    /// Unknown is -1, so an unset MatchType (value 0) reads as Duel, not Unknown.
    /// </summary>
    Unknown = -1,
    Duel,
    Lobby,
    Training,
    Challenge
}

/// <summary>
/// Each failure state comes right after the step that failed, so the numbers follow the order of
/// connection progress.
/// </summary>
public enum ClientState
{
    Initial = 0,
    ConnectingToMaster = 1,
    ConnectedToMaster = 2,
    FailedToConnectToMaster = 3,
    LoggingIn = 4,
    LoggedIn = 5,
    FailedToLogIn = 6,
    BetweenGames = 7,
    RequestedGame = 8,
    AssignedGame = 9,
    FailedToGetGame = 10,
    ConnectingToGameServer = 11,
    ConnectedToGameServer = 12,
    FailedToConnectToGameServer = 13,
    GameStarted = 14,
    GameEnded = 15,
    DisconnectedFromGameServer = 16,
    DisconnectedFromMaster = 17,
    Stop = 18
}

public enum GameServerState
{
    Initial = 0,
    ConnectingToMaster= 1,
    ConnectedToMaster = 2,
    FailedToConnectToMaster = 3,
    Registering = 4,
    Registered = 5,
    FailedToRegister = 6,
    WaitingForClients = 7,
    GameStarted = 8,
    GameEnded = 9, 
    DisconnectedFromMaster = 10,
    Stop = 11
}

/// <summary>
/// Offline is 0, so an unset status reads as Offline.
/// </summary>
public enum FriendStatus
{
    Offline, 
    Away,
    InGame,
    Online
}
