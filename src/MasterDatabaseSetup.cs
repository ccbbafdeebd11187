/*
 * Builds the master server's database accessors from the connection string and registers them
 * with the framework, so the modules find them when the master starts.
 */
using Barebones.MasterServer;
using UnityEngine;

public class MasterDatabaseSetup : MonoBehaviour
{
    public string connectionString = "Server=127.0.0.1;Database=minigolf;Uid=minigolf;Pwd=minigolf;Allow User Variables=True";

    void Awake()
    {
        Msf.Server.DbAccessors.SetAccessor<IEloDatabase>(new EloDbMySQL(connectionString));
        Msf.Server.DbAccessors.SetAccessor<IFriendsDatabase>(new FriendDbMySQL(connectionString));
        Msf.Server.DbAccessors.SetAccessor<IStatusDatabase>(new StatusDbMySQL(connectionString));
        Msf.Server.DbAccessors.SetAccessor<IAuthDatabase>(new AuthDbInMemory());
    }
}
