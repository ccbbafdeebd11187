using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The client's start: connect, version check, Play Games sign-in, login, and their failures.</summary>
[Collection("master")]
public class ClientLoginTests
{
    public ClientLoginTests(Master master)
    {
        Master.ClearDatabase();
    }

    [Fact]
    public void TheClientLogsInAndShowsItsStatisticsWithTheOnlineButtonsEnabled()
    {
        Master.Sql("INSERT INTO users SET username = 'cAnn', total_games = 3, won_games = 2");
        using (Client.LogIn("cAnn"))
        {
            Assert.Equal("3", Client.Text(Client.Menu + "StatisticsPanel/Games"));
            Assert.Equal("2", Client.Text(Client.Menu + "StatisticsPanel/Wins"));
            Assert.Equal("66.67", Client.Text(Client.Menu + "StatisticsPanel/WinRate"));
            Assert.Equal("cAnn", PlayerPrefs.GetString(PlayerPrefsConstants.USERNAME));
            Assert.True(Commands.Find(Client.Menu + "PlayPanel/Duel").GetComponent<Button>().interactable);
            Assert.False(Client.Shown(Client.Menu + "MainPanel/GoOnline"));
            Assert.Null(Client.Dialog);
            Assert.Null(Client.Loading);
        }
    }
}
