/*
 * Storage contract for friendships and pending friend requests. Every operation is asynchronous
 * and answers through a callback: changes report a Barebones ResponseStatus, while queries give
 * name lists or counts.
 */
using System;
using System.Collections.Generic;
using Barebones.Networking;

/// <summary>
/// 定义友谊系统相关的数据库方法，
/// 子类 <see cref="FriendDbMySQL"/>
/// </summary>
public interface IFriendsDatabase
{
    void GetFriends(string username, Action<List<string>> doneCallback);
    void GetFriendRequests(string username, Action<List<string>> doneCallback);
    /// <summary>
    /// Each write call takes a pair of usernames, and its result comes only as a ResponseStatus.
    /// </summary>
    void AddFriends(string username1, string username2, Action<ResponseStatus> doneCallback);
    void RemoveRequest(string username1, string username2, Action<ResponseStatus> doneCallback);
    void RemoveFriends(string username1, string username2, Action<ResponseStatus> doneCallback);
    void AddFriendRequest(string username1, string username2, Action<ResponseStatus> doneCallback);
    /// <summary>
    /// Requests are counted separately by direction, those sent from the user and those sent to
    /// them.
    /// </summary>
    void GetCountRequestsFrom(string username, Action<int> doneCallback);
    void GetCountRequestsTo(string username, Action<int> doneCallback);
    void GetCountFriends(string username, Action<int> doneCallback);
}
