/*
 * Storage contract for player Elo ratings; every call reports completion or results through its
 * callback instead of a return value.
 */
using System;

/// <summary>
/// 定义排名分数相关的数据库方法
/// </summary>
public interface IEloDatabase
{
    void CreateUserElo(string username, Action doneCallback);
    void CreateUserIfNotExist(string username, Action doneCallback);
    void UpdateUserElo(EloRatingPacket details, Action doneCallback);
    void GetUserElo(string username, Action<EloRatingPacket> doneCallback);
    /// <summary>
    /// All three leaderboard queries take the requesting user's name and differ only in the number
    /// in their names.
    /// </summary>
    void GetLeaderBoardElo1(string username, Action<LeaderboardPacket> doneCallback);
    void GetLeaderBoardElo9(string username, Action<LeaderboardPacket> doneCallback);
    void GetLeaderBoardElo18(string username, Action<LeaderboardPacket> doneCallback);
}
