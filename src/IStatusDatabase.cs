/*
 * Contract for reading server status as an integer through a callback.
 */
using System;

/// <summary>
/// 定义服务器状态相关的数据库方法
/// </summary>
public interface IStatusDatabase
{
    void GetServerStatus(Action<int> callback);
}
