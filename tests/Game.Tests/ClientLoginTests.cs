/*
 * Drives the game client against the shared master through its startup: connecting, checking its
 * version against the master's, signing in to Play Games and logging in. It also covers what each
 * failure offers the player. Each test seeds the database, starts the client under a name and
 * polls dialogs, loading text and menu widgets while frames run. Several tests change state the
 * master keeps, such as the module's version or the current culture, and put it back in a finally
 * block so later tests in the collection see the defaults.
 */
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The client's start: connect, version check, Play Games sign-in, login, and their failures.</summary>
[Collection("master")]
public class ClientLoginTests
{
    /// <summary>
    /// Kept so tests can reach the master's modules, such as VersionControll and CustomAuthModule.
    /// </summary>
    private readonly Master master;

    public ClientLoginTests(Master master)
    {
        this.master = master;
        // The master is one instance for the whole collection, so rows from earlier tests are
        // removed here. This also sets the status back to open, so the maintenance check never
        // refuses these logins.
        Master.ClearDatabase();
    }

    [Fact]
    public void TheClientLogsInAndShowsItsStatisticsWithTheOnlineButtonsEnabled()
    {
        // Seeds the statistics the menu should show: 3 games, 2 wins.
        Master.Sql("INSERT INTO users SET username = 'cAnn', total_games = 3, won_games = 2");
        using (Client.LogIn("cAnn"))
        {
            Assert.Equal("3", Client.Text(Client.Menu + "StatisticsPanel/Games"));
            Assert.Equal("2", Client.Text(Client.Menu + "StatisticsPanel/Wins"));
            // The win rate is a percentage to two decimals: 2 / 3 = 0.6667, which shows as 66.67.
            Assert.Equal("66.67", Client.Text(Client.Menu + "StatisticsPanel/WinRate"));
            Assert.Equal("cAnn", PlayerPrefs.GetString(PlayerPrefsConstants.USERNAME));
            Assert.True(Commands.Find(Client.Menu + "PlayPanel/Duel").GetComponent<Button>().interactable);
            Assert.False(Client.Shown(Client.Menu + "MainPanel/GoOnline"));
            Assert.Null(Client.Dialog);
            Assert.Null(Client.Loading);
        }
    }

    [Fact]
    public void AVersionOtherThanTheMastersOpensTheUpdateDialogWhichChecksAgain()
    {
        const string mismatch = "Your actual version of the game does not match the version on server!\n\nPlease check for updates on Google Play!";
        var versions = master.Module<VersionControll>();
        // Raising the master's version to 2 makes it differ from the client's, which the test
        // expects to open the update dialog.
        versions.version = 2f;
        try
        {
            using (Client.LogIn("cFay"))
            {
                Master.Until(() => Client.Dialog == mismatch);
                // Puts the master's version back before pressing Update, so the check that Update
                // runs matches and no dialog reopens.
                versions.version = 1f;
                Client.Answer(mismatch, "Update");
                Master.Frames(10);
                Assert.Null(Client.Dialog);
            }
        }
        finally
        {
            // Restores the version even if an assertion failed, because every later test shares
            // this module.
            versions.version = 1f;
        }
    }

    [Fact]
    public void InACommaDecimalLocaleTheMastersVersionMatchesAndNoDialogOpens()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // German formatting writes decimals with a comma, so this checks that a culture-specific
        // decimal separator does not cause a version mismatch.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            using (Client.LogIn("cGus"))
            {
                Master.Frames(10);
                Assert.Null(Client.Dialog);
            }
        }
        finally
        {
            // Restores the culture, which would otherwise leak into every later test on this
            // thread.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AnUnreachableMasterOffersRetryAndPlayOfflineWhichDisablesTheOnlineButtons()
    {
        // One port above the master has nothing listening, so the connection attempt fails.
        using (Client.Start("cBen", Master.Port + 1))
        {
            Master.Until(() => Client.Loading == "Connecting to the server");
            Client.Answer("Can't connect to server", "Play offline");
            Assert.False(Commands.Find(Client.Menu + "PlayPanel/Duel").GetComponent<Button>().interactable);
            Assert.True(Client.Shown(Client.Menu + "MainPanel/GoOnline"));
            Assert.Null(Client.Loading);
        }
    }

    [Fact]
    public void SignInWithoutAPlayGamesNameOffersRetryThatLogsInOnceSignedIn()
    {
        // Starting with a null name makes the Play Games sign-in fail.
        using (Client.Start(null))
        {
            Master.Until(() => Client.Dialog == "Authentication on google play services failed");
            // On this dialog the second button reads Offline rather than Play offline.
            Assert.Equal("Offline", Client.Text("Canvas/DialogBox/Button2/Text"));
            // Sets the name before pressing Retry, so that attempt succeeds and goes on to log in.
            GooglePlayGames.PlayGamesPlatform.PlayerName = "cCid";
            Client.Answer("Authentication on google play services failed", "Retry");
            Master.Until(() => Client.Text(Client.Menu + "Friends/Username") == "cCid");
        }
    }

    [Fact]
    public void ANameLoggedInElsewhereIsRefusedWithTheMastersMessage()
    {
        // The raw player holds the name on the master first, so the client's login under the same
        // name is refused with the message the master sends.
        using (Player.LogIn("cDan"))
        using (Client.Start("cDan"))
            Client.Answer("You are already logged in...", "Play offline");
    }

    [Fact]
    public void WhenTheMasterDropsTheClientTheDialogOffersToConnectAgain()
    {
        using (Client.LogIn("cEve"))
        {
            // Drops the client's connection from the master's side through the auth module's
            // record of the logged-in user.
            master.Module<CustomAuthModule>().GetLoggedInUser("cEve").Peer.Disconnect("gone");
            Client.Answer("Disconnected from server", "Connect");
            // Reconnecting counts as done only when the client is logged in again and no loading
            // text or dialog is left.
            Master.Until(() => Msf.Client.Auth.IsLoggedIn && Client.Loading == null && Client.Dialog == null);
        }
    }
}
