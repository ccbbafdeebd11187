/*
 * Reads one integer server status from the status table and passes it to the callback on the
 * calling thread; the callback gets -1 when the table has no rows.
 */
using Barebones.Logging;
using Barebones.MasterServer;
using MySql.Data.MySqlClient;
using System;
using UnityEngine;

public class StatusDbMySQL : IStatusDatabase
{

    public static readonly string STATUS = "status";

    string connectionString = string.Empty;

    BmLogger Logger = Msf.Create.Logger(typeof(CustomMatchmaker).Name);

    public StatusDbMySQL(string connectionString)
    {
        this.connectionString = connectionString;
    }

    public void GetServerStatus(Action<int> callback)
    {
        // Stays -1 when the query returns no rows, which is the value the callback then receives.
        int serverStatus = -1;

        using (MySqlConnection con = new MySqlConnection(connectionString))
        {
            using (MySqlCommand cmd = new MySqlCommand())
            {
                con.Open();

                cmd.Connection = con;
                cmd.CommandText = "SELECT * FROM status LIMIT 1";

                MySqlDataReader reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    Logs.Error("Tried to get status of server, but query returns 0 rows");
                    callback.Invoke(serverStatus);
                    return;
                }

                reader.Read();

                // Reads the column named by STATUS from the first row; LIMIT 1 means at most one
                // row comes back.
                serverStatus = reader.GetInt32(STATUS);

                reader.Close();
            }
        }

        callback.Invoke(serverStatus);
    }
}
