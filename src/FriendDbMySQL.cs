/*
 * Stores friendships and pending friend requests in a MySQL database and reports each result
 * through a callback, not a return value. Every method opens its own connection from the stored
 * connection string, runs parameterised SQL that turns usernames into user ids with subqueries,
 * and calls the callback on the caller's thread once the connection has been disposed. A
 * friendship is one row in friends, and either user may be in either column, so lookups and
 * deletes check both orders. A request is directional, from userfrom to userto. AddFriends turns a
 * pending request into a friendship, so it expects AddFriendRequest to have run first.
 */
using System;
using Barebones.Logging;
using Barebones.MasterServer;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using Barebones.Networking;

class FriendDbMySQL : IFriendsDatabase
{
    /// <summary>
    /// Set once by the constructor and read by every method to open a new connection per call, so
    /// no connection is shared between calls.
    /// </summary>
    private string connectionString = string.Empty;
    BmLogger Logger = Msf.Create.Logger(typeof(CustomMatchmaker).Name);


    public FriendDbMySQL(string connectionString)
    {
        this.connectionString = connectionString;
    }
    /// <summary>
    /// Inserts the friendship row and deletes the matching request in either direction inside one
    /// transaction. It reports Success only when both steps touch at least one row. If no request
    /// exists, the insert is rolled back and the result is Failed. A duplicate friendship gives
    /// Failed, and any other MySQL error gives Error.
    /// </summary>
    public void AddFriends(string username1, string username2, Action<ResponseStatus> doneCallback)
    {
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            MySqlTransaction myTrans = con.BeginTransaction();

            try {
                cmd.Connection = con;
                cmd.CommandText = "INSERT INTO friends SET friend1 = (SELECT id FROM users WHERE username = @username1), friend2 = (SELECT id FROM users WHERE username = @username2);";
                cmd.Parameters.AddWithValue("@username1", username1);
                cmd.Parameters.AddWithValue("@username2", username2);
                // An INSERT ... SET either adds exactly one row or throws, so this branch is a
                // guard rather than the usual path. An unknown username normally surfaces as an
                // exception.
                int count = cmd.ExecuteNonQuery();

                if (count <= 0) {
                    myTrans.Rollback();
                    Logger.Error("Insert friend affected 0 or less rows");
                    doneCallback.Invoke(ResponseStatus.Error);
                    return;
                }

                // The first statement's parameters are cleared so the same names can be bound
                // again for the delete.
                cmd.Parameters.Clear();
                cmd.CommandText = "DELETE FROM requests WHERE (userfrom = (SELECT id from users WHERE username = @username1) AND userto = (SELECT id from users WHERE username = @username2)) OR (userfrom = (SELECT id from users WHERE username = @username2) AND userto = (SELECT id from users WHERE username = @username1)); ";
                cmd.Parameters.AddWithValue("@username1", username1);
                cmd.Parameters.AddWithValue("@username2", username2);
                count = cmd.ExecuteNonQuery();

                // A count of zero here means there was no pending request between the two users,
                // so the friendship just inserted is undone.
                if (count <= 0) {
                    myTrans.Rollback();
                    Logger.Error("Delete friend affected 0 or less rows");
                    doneCallback.Invoke(ResponseStatus.Failed);
                    return;
                }

                myTrans.Commit();
            }
            catch (MySqlException e) {
                // Je to duplicate entry
                if (e.Number == 1062) {
                    Logger.Info("This friendship already exist: " + username1 + " " + username2);

                    try {
                        myTrans.Rollback();
                    }
                    catch (MySqlException e2) {
                        Logger.Error(e2.ToString());
                    }
                    doneCallback.Invoke(ResponseStatus.Failed);
                    return;

                }
                // For any other error the rollback is attempted first. If the rollback itself
                // throws, that error is logged in place of the original one, and the result is
                // still Error.
                try {
                    myTrans.Rollback();
                }
                catch (MySqlException e2) {
                    Logger.Error(e2.ToString());
                    doneCallback.Invoke(ResponseStatus.Error);
                    return;
                }
                Logger.Error(e.ToString());    
                doneCallback.Invoke(ResponseStatus.Error);
                return;
            }
        }
        // Reached only after a commit, because every failure path above returns early.
        doneCallback.Invoke(ResponseStatus.Success);
    }

    /// <summary>
    /// Deletes the friendship row whichever column order it was stored in. A count of zero, for
    /// example from an unknown user or no friendship, gives Failed. Exceptions from opening the
    /// connection or running the query are not caught here.
    /// </summary>
    public void RemoveFriends(string username1, string username2, Action<ResponseStatus> doneCallback)
    {
        ResponseStatus status = ResponseStatus.Default;
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "DELETE FROM friends WHERE (friend1 = (SELECT id FROM users WHERE username = @username1) AND friend2 = (SELECT id FROM users WHERE username = @username2)) OR (friend1 = (SELECT id FROM users WHERE username = @username2) AND friend2 = (SELECT id FROM users WHERE username = @username1)); ";
            cmd.Parameters.AddWithValue("@username1", username1);
            cmd.Parameters.AddWithValue("@username2", username2);
            int count = cmd.ExecuteNonQuery();

            if (count <= 0)
                status = ResponseStatus.Failed;
            else
                status = ResponseStatus.Success;
        }
        doneCallback.Invoke(status);
    }

    /// <summary>
    /// Records a request from username1 to username2. Status is set to Success before running the
    /// statement, so only the catch block can change it.
    /// </summary>
    public void AddFriendRequest(string username1, string username2, Action<ResponseStatus> doneCallback)
    {
        ResponseStatus status = ResponseStatus.Default;
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "INSERT INTO requests SET userfrom = (SELECT id FROM users WHERE username = @username1), userto = (SELECT id FROM users WHERE username = @username2);";
            cmd.Parameters.AddWithValue("@username1", username1);
            cmd.Parameters.AddWithValue("@username2", username2);
            try {
                status = ResponseStatus.Success;
                cmd.ExecuteNonQuery();
            }
            catch (MySqlException e)
            {
                // Je to duplicate entry
                if (e.Number == 1062)
                {
                    status = ResponseStatus.Failed;
                    Logger.Info("This request already exist: " + username1 + " " + username2);
                }
                // Dany user ne existuje
                else if (e.Number == 1048) {
                    status = ResponseStatus.Invalid;
                    Logger.Info("This user does not exist: " + username1 + " " + username2 + "   " + e.Message);
                }
                else
                {
                    // This path invokes the callback itself and returns, so the final invoke below
                    // is not reached for unexpected errors.
                    status = ResponseStatus.Error;
                    Logger.Error("MYSQL ExceptionNumber: " + e.Number + "\n" + e.StackTrace);
                    doneCallback.Invoke(status);
                    return;
                }

            }
        }
        doneCallback.Invoke(status);
    }

    /// <summary>
    /// Unlike the delete in AddFriends, this removes only the request from username1 to username2,
    /// not one in the reverse direction. A count of zero gives Failed.
    /// </summary>
    public void RemoveRequest(string username1, string username2, Action<ResponseStatus> doneCallback)
    {
        ResponseStatus status = ResponseStatus.Default;
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "DELETE FROM requests WHERE (userfrom = (SELECT id from users WHERE username = @username1) AND userto = (SELECT id from users WHERE username = @username2)); ";
            cmd.Parameters.AddWithValue("@username1", username1);
            cmd.Parameters.AddWithValue("@username2", username2);
            int count = cmd.ExecuteNonQuery();

            if (count <= 0)
                status = ResponseStatus.Failed;
            else
                status = ResponseStatus.Success;
        }
        doneCallback.Invoke(status);
    }

    /// <summary>
    /// Collects incoming requests only, meaning rows whose recipient is username. The list holds
    /// the senders' usernames, and it is empty rather than null when there are none.
    /// </summary>
    public void GetFriendRequests(string username, Action<List<string>> doneCallback)
    {
        List<string> list = new List<string>();
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            // The friendto column is selected but never read. Only friendfrom is added to the
            // list.
            cmd.CommandText = "SELECT ua.username as friendfrom, ub.username as friendto FROM requests as r inner JOIN users as ua on ua.id=r.userfrom inner JOIN users as ub on ub.id=r.userto WHERE ub.username = @username;";
            cmd.Parameters.AddWithValue("@username", username);
            MySqlDataReader Datareader = cmd.ExecuteReader();
            if (!Datareader.HasRows)
                Logs.Info("Nothing was selected");
            while (Datareader.Read())
            {
                string friendfrom = Datareader["friendfrom"].ToString();
                list.Add(friendfrom);
            }

            Datareader.Close();
        }

        doneCallback.Invoke(list);

    }

    /// <summary>
    /// Returns the other user in each friendship row. For example, a stored row (alice, bob)
    /// queried for "bob" yields "alice", and queried for "alice" yields "bob". The comparison is an
    /// exact string match against the username that was passed in.
    /// </summary>
    public void GetFriends(string username, Action<List<string>> doneCallback)
    {
        List<string> list = new List<string>();
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "SELECT ua.username as user1, ub.username as user2 FROM friends as f inner JOIN users as ua on ua.id = f.friend1 inner JOIN users as ub on ub.id = f.friend2 WHERE ua.username = @username OR ub.username = @username";
            cmd.Parameters.AddWithValue("@username", username);
            MySqlDataReader Datareader = cmd.ExecuteReader();
            if (!Datareader.HasRows)
                Logs.Info("Nothing was selected");
            while (Datareader.Read())
            {
                string user1 = Datareader["user1"].ToString();
                string user2 = Datareader["user2"].ToString();
                list.Add(user1 == username ? user2 : user1);
            }

            Datareader.Close();
        }

        doneCallback.Invoke(list);
    }

    public void GetCountRequestsFrom(string username, Action<int> doneCallback)
    {
        // The value -1 stays only if the reader returns no row. Because count(*) always returns
        // one row, a successful query gives 0 or more, including 0 for an unknown username.
        int count = -1;
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "SELECT count(*) as 'count' FROM requests WHERE userfrom = (SELECT id FROM users WHERE username = @username) ";
            cmd.Parameters.AddWithValue("@username", username);
            MySqlDataReader Datareader = cmd.ExecuteReader();
            if (!Datareader.HasRows)
                Logs.Info("Nothing was selected");
            if (Datareader.Read())
            {
                // The count value is converted to text and parsed back into an int.
                count = int.Parse(Datareader["count"].ToString());
            }

            Datareader.Close();
        }
        doneCallback.Invoke(count);
    }

    /// <summary>
    /// Counts requests addressed to username, the mirror of GetCountRequestsFrom, which counts by
    /// sender. It uses the same -1 default and parsing.
    /// </summary>
    public void GetCountRequestsTo(string username, Action<int> doneCallback)
    {
        int count = -1;
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "SELECT count(*) as 'count' FROM requests WHERE userto = (SELECT id FROM users WHERE username = @username) ";
            cmd.Parameters.AddWithValue("@username", username);
            MySqlDataReader Datareader = cmd.ExecuteReader();
            if (!Datareader.HasRows)
                Logs.Info("Nothing was selected");
            if (Datareader.Read())
            {
                count = int.Parse(Datareader["count"].ToString());
            }

            Datareader.Close();
        }
        doneCallback.Invoke(count);
    }

    /// <summary>
    /// Counts friendship rows where the user appears in either column. Since each friendship is a
    /// single row, the result equals the number of friends returned by GetFriends.
    /// </summary>
    public void GetCountFriends(string username, Action<int> doneCallback)
    {
        int count = -1;
        using (var con = new MySqlConnection(connectionString))
        using (MySqlCommand cmd = new MySqlCommand())
        {
            con.Open();
            cmd.Connection = con;
            cmd.CommandText = "SELECT count(*) as 'count' FROM friends WHERE friend1 = (SELECT id FROM users WHERE username = @username) OR friend2 = (SELECT id FROM users WHERE username = @username)";
            cmd.Parameters.AddWithValue("@username", username);
            MySqlDataReader Datareader = cmd.ExecuteReader();
            if (!Datareader.HasRows)
                Logs.Info("Nothing was selected");
            if (Datareader.Read())
            {
                count = int.Parse(Datareader["count"].ToString());
            }

            Datareader.Close();
        }
        doneCallback.Invoke(count);
    }
}
