/*
 * Stores and reads per-player rating rows in a MySQL users table, one username per row with
 * columns for the one-, nine- and eighteen-hole ratings, games played, games won and an admin
 * flag. Every method opens its own connection, runs its statements synchronously and then calls
 * the supplied callback on the same thread before returning. Because of that, callers that nest
 * one call inside another's callback get them in strict sequence. The column-name constants are
 * shared with the rating module, which also uses them as keys on matchmaker player properties.
 * Some failures throw, and others end the method early without calling the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Barebones.Logging;
using Barebones.MasterServer;
using MySql.Data.MySqlClient;

internal class EloDbMySQL : IEloDatabase {
	/// <summary>
	/// Column names in the users table. The rating module reuses the same strings as player
	/// property keys, so renaming one changes both the SQL reads and the property lookups.
	/// </summary>
	public static readonly string ELO1 = "elo1";
    public static readonly string ELO9 = "elo9";
    public static readonly string ELO18 = "elo18";
    public static readonly string TOTAL_GAMES = "total_games";
    public static readonly string WON_GAMES = "won_games";
    public static readonly string IS_ADMIN = "is_admin";

    private string connectionString = String.Empty;
    private BmLogger Logger = Msf.Create.Logger(typeof(CustomMatchmaker).Name);

    public EloDbMySQL(string connectionString) {
        this.connectionString = connectionString;
    }

    /// <summary>
    /// Inserts a row holding only the username, so every other column takes its table default. Any
    /// database error, including a duplicate name, throws out of this method and the callback is
    /// not run.
    /// </summary>
    public void CreateUserElo(string username, Action doneCallback) {
        using (MySqlConnection conn = new MySqlConnection(connectionString)) {
            using (MySqlCommand cmd = new MySqlCommand()) {
                conn.Open();
                cmd.Connection = conn;

                cmd.CommandText = "INSERT INTO users SET username = @username";
                cmd.Parameters.AddWithValue("@username", username);
                cmd.ExecuteNonQuery();
            }
        }

        doneCallback.Invoke();
    }

    /// <summary>
    /// Runs the same insert as CreateUserElo, but a duplicate name counts as success: the callback
    /// runs both for a new user and for one already stored.
    /// </summary>
    public void CreateUserIfNotExist(string username, Action doneCallback) {
        using (MySqlConnection conn = new MySqlConnection(connectionString)) {
            using (MySqlCommand cmd = new MySqlCommand()) {
                conn.Open();
                cmd.Connection = conn;

                cmd.CommandText = "INSERT INTO users SET username = @username";
                cmd.Parameters.AddWithValue("@username", username);
                
                try {
                    cmd.ExecuteNonQuery();
                }
                catch(MySqlException ex) {
                    // 1062 is MySQL's duplicate-entry error, raised only if username carries a
                    // unique key. Any other error is logged and the callback is skipped.
                    if(ex.Number == 1062) {
                        Logger.Info("User logged in and already exist in database: " + username);
                    }
                    else {
                        Logger.Error(ex);
                        return;
                    }
                }
            }
        }

        doneCallback.Invoke();
    }

    /// <summary>
    /// Reads the full row for one username and passes it to the callback as a packet.
    /// </summary>
    public void GetUserElo(string username, Action<EloRatingPacket> doneCallback) {
        EloRatingPacket packet = null;

        using (MySqlConnection conn = new MySqlConnection(connectionString)) {
            using (MySqlCommand cmd = new MySqlCommand()) {
                conn.Open();
                cmd.Connection = conn;

                cmd.CommandText = "SELECT * FROM users WHERE username = @username";
                cmd.Parameters.AddWithValue("@username", username);
                MySqlDataReader r = cmd.ExecuteReader();
                // With no matching row the method logs and returns without invoking the callback,
                // so a caller waiting on it gets no reply.
                if(!r.HasRows) {
                    Logs.Error("Tried to save a profile of a user who has no account: " + username);
                    return;
                }
                // Only the first row is used. Columns are read by the names in the constants
                // above, so they must exist and hold non-null integers, with is_admin as a
                // boolean.
                r.Read();        
                packet = new EloRatingPacket {
                    Username = r["username"] as string,
                    Elo1 = r.GetInt32(ELO1),
                    Elo9 = r.GetInt32(ELO9),
                    Elo18 = r.GetInt32(ELO18),
                    TotalGames = r.GetInt32(TOTAL_GAMES),
                    WonGames = r.GetInt32(WON_GAMES),
                    IsAdmin = r.GetBoolean(IS_ADMIN)
                };

                r.Close();
            }
        }

        doneCallback.Invoke(packet);
    }

    /// <summary>
    /// Overwrites the three ratings and both game counts for the row whose username matches;
    /// is_admin is not written. No row is created if the name is absent, and the callback still
    /// runs.
    /// </summary>
    public void UpdateUserElo(EloRatingPacket details, Action doneCallback) {
        using (MySqlConnection conn = new MySqlConnection(connectionString)) {
            using (MySqlCommand cmd = new MySqlCommand()) {
                conn.Open();
                cmd.Connection = conn;

                cmd.CommandText = "UPDATE users SET elo1 = @elo1,elo9 = @elo9,elo18 = @elo18,total_games = @totalGames,won_games = @wonGames WHERE username = @username";
                cmd.Parameters.AddWithValue("@username", details.Username);
                cmd.Parameters.AddWithValue("@elo1", details.Elo1);
                cmd.Parameters.AddWithValue("@elo9", details.Elo9);
                cmd.Parameters.AddWithValue("@elo18", details.Elo18);
                cmd.Parameters.AddWithValue("@totalGames", details.TotalGames);             
                cmd.Parameters.AddWithValue("@wonGames", details.WonGames); 
                cmd.ExecuteNonQuery();             
            }
        }

        doneCallback.Invoke();
    }

    /// <summary>
    /// Builds the one-hole leaderboard in two queries on one connection: first the top ten by elo1,
    /// then the caller's own rank in the full ordering. GetLeaderBoardElo9 and GetLeaderBoardElo18
    /// repeat the same steps with their own column.
    /// </summary>
    public void GetLeaderBoardElo1(string username, System.Action<LeaderboardPacket> doneCallback)
    {
        LeaderboardPacket packet = null;

        using(MySqlConnection connection = new MySqlConnection(connectionString)) {
            using(MySqlCommand command = new MySqlCommand()) {
                connection.Open();
                command.Connection = connection;
                // The rank is the row's number in rating order, counted by the server after the
                // sort. Players with equal ratings still get consecutive distinct ranks.
                command.CommandText = "SELECT ROW_NUMBER() OVER (ORDER BY elo1 DESC) AS `rank`, username, elo1 " +
                "FROM users " +
                "ORDER BY `rank` LIMIT 10; ";

                MySqlDataReader reader = command.ExecuteReader();
                // An empty users table ends the method here without invoking the callback.
                if(!reader.HasRows) {
                    Logs.Error("Nothing was selected");
                    return;
                }
                packet = new LeaderboardPacket();
                packet.topPlayers = new List<LeaderboardPlayer>();

                while(reader.Read()) {
                    // Rank and rating are parsed from their text form, so the code doesn't depend
                    // on which integer type the server returns for the computed column.
                    int rank = Int32.Parse(reader["rank"].ToString());
                    string u = reader["username"].ToString();
                    int elo1 = Int32.Parse(reader["elo1"].ToString());
                    packet.topPlayers.Add(new LeaderboardPlayer(rank, u, elo1));
                }

                reader.Close();

                // The inner query ranks every user and the outer one keeps just the caller's row,
                // so a caller in 57th place gets rank 57.
                command.CommandText = "SELECT* FROM " +
                "(SELECT ROW_NUMBER() OVER (ORDER BY elo1 DESC) AS `rank`, username, elo1 " +
                "FROM users) as subselect " +
                "where subselect.username = @username;";

                // Clearing leaves the reused command with exactly the one parameter this query
                // needs.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@username", username);

                reader = command.ExecuteReader();
                // If the username has no row, localPlayer is left unassigned and the callback
                // still gets the packet with the top list.
                if(reader.Read()) {
                    int rank = Int32.Parse(reader["rank"].ToString());
                    string u = reader["username"].ToString();
                    int elo1 = Int32.Parse(reader["elo1"].ToString());
                    packet.localPlayer = new LeaderboardPlayer(rank, u, elo1);
                }

                reader.Close();
            }
        }

        doneCallback.Invoke(packet);
    }

    /// <summary>
    /// Eighteen-hole counterpart of GetLeaderBoardElo1, ordered by elo18.
    /// </summary>
    public void GetLeaderBoardElo18(string username, System.Action<LeaderboardPacket> doneCallback)
    {
        LeaderboardPacket packet = null;

        using (MySqlConnection connection = new MySqlConnection(connectionString))
        {
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT ROW_NUMBER() OVER (ORDER BY elo18 DESC) AS `rank`, username, elo18 " +
                "FROM users " +
                "ORDER BY `rank` LIMIT 10; ";

                MySqlDataReader reader = command.ExecuteReader();
                if (!reader.HasRows) {
                    Logs.Error("Nothing was selected");
                    return;
                }
                packet = new LeaderboardPacket();
                packet.topPlayers = new List<LeaderboardPlayer>();

                while (reader.Read())
                {
                    int rank = Int32.Parse(reader["rank"].ToString());
                    string u = reader["username"].ToString();
                    int elo18 = Int32.Parse(reader["elo18"].ToString());
                    packet.topPlayers.Add(new LeaderboardPlayer(rank, u, elo18));
                }

                reader.Close();

                // Ranks the whole table, as in the one-hole version.
                command.CommandText = "SELECT* FROM " +
                "(SELECT ROW_NUMBER() OVER (ORDER BY elo18 DESC) AS `rank`, username, elo18 " +
                "FROM users) as subselect " +
                "where subselect.username = @username;";

                command.Parameters.Clear();
                command.Parameters.AddWithValue("@username", username);

                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    int rank = Int32.Parse(reader["rank"].ToString());
                    string u = reader["username"].ToString();
                    int elo18 = Int32.Parse(reader["elo18"].ToString());
                    packet.localPlayer = new LeaderboardPlayer(rank, u, elo18);
                }

                reader.Close();
            }
        }

        doneCallback.Invoke(packet);
    }

    /// <summary>
    /// Nine-hole counterpart of GetLeaderBoardElo1, ordered by elo9.
    /// </summary>
    public void GetLeaderBoardElo9(string username, System.Action<LeaderboardPacket> doneCallback)
    {
        LeaderboardPacket packet = null;

        using (MySqlConnection connection = new MySqlConnection(connectionString))
        {
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT ROW_NUMBER() OVER (ORDER BY elo9 DESC) AS `rank`, username, elo9 " +
                "FROM users " +
                "ORDER BY `rank` LIMIT 10; ";

                MySqlDataReader reader = command.ExecuteReader();
                if (!reader.HasRows) {
                    Logs.Error("Nothing was selected");
                    return;
                }
                packet = new LeaderboardPacket();
                packet.topPlayers = new List<LeaderboardPlayer>();

                while (reader.Read())
                {
                    int rank = Int32.Parse(reader["rank"].ToString());
                    string u = reader["username"].ToString();
                    int elo9 = Int32.Parse(reader["elo9"].ToString());
                    packet.topPlayers.Add(new LeaderboardPlayer(rank, u, elo9));
                }

                reader.Close();

                command.CommandText = "SELECT* FROM " +
                "(SELECT ROW_NUMBER() OVER (ORDER BY elo9 DESC) AS `rank`, username, elo9 " +
                "FROM users) as subselect " +
                "where subselect.username = @username;";

                command.Parameters.Clear();
                command.Parameters.AddWithValue("@username", username);

                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    int rank = Int32.Parse(reader["rank"].ToString());
                    string u = reader["username"].ToString();
                    int elo9 = Int32.Parse(reader["elo9"].ToString());
                    packet.localPlayer = new LeaderboardPlayer(rank, u, elo9);
                }

                reader.Close();
            }
        }

        doneCallback.Invoke(packet);
    }
}
