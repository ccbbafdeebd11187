/*
 * Tests logging in to the master with raw players. It covers first-time accounts, duplicate names,
 * maintenance status and guest logins. Each test starts from empty tables with the status open,
 * and the status row is read at login. The test that deletes that row puts an open one back.
 */
using Barebones.MasterServer;
using Xunit;

[Collection("master")]
public class LoginTests
{
    public LoginTests(Master master)
    {
        Master.ClearDatabase();
    }

    [Fact]
    public void FirstLoginCreatesTheUsersRowAndTheReplyCarriesItsRatings()
    {
        using (var player = Player.LogIn("Anna"))
        {
            // The first login creates the users row.
            Assert.Equal(1L, Master.Sql("SELECT COUNT(*) FROM users WHERE username = 'Anna'"));
            var properties = player.Account.Properties;
            // A new account starts at 1000 on each of the three ratings, with no games played.
            Assert.Equal("1000", properties["elo1"]);
            Assert.Equal("1000", properties["elo9"]);
            Assert.Equal("1000", properties["elo18"]);
            Assert.Equal("0", properties["total_games"]);
            Assert.Equal("0", properties["won_games"]);
        }
        // A later login under the same name finds the existing row and adds none.
        using (var again = Player.LogIn("Anna"))
            Assert.Equal(1L, Master.Sql("SELECT COUNT(*) FROM users WHERE username = 'Anna'"));
    }

    [Fact]
    public void SecondLoginOfTheSameNameIsRefused()
    {
        using (Player.LogIn("Bert"))
        using (Player.LogIn("bert", out var error))
            Assert.Equal("You are already logged in...", error);
    }

    [Fact]
    public void MaintenanceRefusesPlayersButLetsAdminsIn()
    {
        // Status 1 puts the server into maintenance.
        Master.ClearDatabase(status: 1);
        Master.Sql("INSERT INTO users SET username = 'Boss', is_admin = TRUE");
        using (Player.LogIn("Carl", out var error))
            Assert.StartsWith("Server maintenancein progress", error);
        // The admin flag lets this account in despite maintenance.
        using (var admin = Player.LogIn("Boss"))
            Assert.True(admin.Account.IsAdmin);
    }

    [Fact]
    public void WithoutAStatusRowPlayersAreLetIn()
    {
        // With no status row at all, logins must still succeed.
        Master.Sql("DELETE FROM status");
        try
        {
            using (Player.LogIn("Dora")) { }
        }
        finally
        {
            // Puts back an open status row, which later tests' ClearDatabase updates.
            Master.Sql("INSERT INTO status (status) VALUES (0)");
        }
    }

    [Fact]
    public void GameServersLogInAsGuests()
    {
        using (var server = new Player())
        {
            // A sentinel that is not null, so the wait can tell a callback with a null error from
            // no callback yet.
            string error = "none";
            server.Auth.LogInAsGuest((account, e) => { server.Account = account; error = e; });
            Master.Until(() => error != "none");
            Assert.Null(error);
            Assert.True(server.Account.IsGuest);
            Assert.StartsWith("Guest-", server.Account.Username);
        }
    }
}
