/*
 * Drives the menu of an offline client in-process through Client.Do commands, PlayerPrefs and the
 * menu's singletons. It checks shop unlocks, ball selection, the daily reward, the map and hole
 * pickers, the menu camera, the friends header and the fruit animation. Each test starts from the
 * constructor's state: a last claim of now, the daily reward hidden and the main panel shown. The
 * settings and Escape tests launch separate client processes through dotnet and read what they
 * print. MenuEscapeTests repeats the Escape check in the training collection, after a training.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.Examples;
using Xunit;

/// <summary>The menu's own jobs, offline: shop, fruits, daily reward, settings, Escape, the hole picker.</summary>
[Collection("master")]
public class MenuTests : IDisposable
{
    private const string Menu = Client.Menu;
    private readonly Client client;

    public MenuTests(Master master)
    {
        // LAST_DAY is set to now so the daily reward does not open by itself, and its panel is
        // turned off too; two frames let the switch to the main panel take effect.
        client = Client.Offline();
        PlayerPrefs.SetString(PlayerPrefsConstants.LAST_DAY, Convert.ToString(DateTime.Now));
        Commands.Find(Menu + "DailyReward").SetActive(false);
        MenuPanelManager.singleton.ShowMenu();
        MenuPanelManager.singleton.SwitchToMainPanel();
        Master.Frames(2);
    }

    public void Dispose() => client.Dispose();

    private static void OpenShop(int fruits)
    {
        // The fruit count is set before the click, so the shop opens showing that many fruits.
        PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, fruits);
        Client.Do("click " + Menu + "MainPanel/Shop");
        Master.Frames(2);
    }

    private static void Close(string window, string button = "BackButton")
    {
        // Clicks the window's close button, by default its BackButton, and waits until the window
        // is no longer shown.
        Client.Do("click " + window + "/" + button);
        Master.Until(() => !Client.Shown(window));
    }

    /// <summary>Opens the shop with this many fruits and clicks a locked ball: the unlock window's button says this.</summary>
    private static void Offer(string ball, int fruits, string button)
    {
        // Each ball is kept under its own key, read by these tests as 0 not bought, 1 bought, 2
        // selected, so 0 makes the click open the unlock window.
        PlayerPrefs.SetInt(ball, 0);
        OpenShop(fruits);
        Client.Do("click " + Menu + "ShopPanel/Balls/List/" + ball);
        Assert.Equal(button, Client.Text(Menu + "UnlockPanel/Window/Unlock/Text"));
    }

    [Fact]
    public void UnlockingABallWithEnoughFruitsSpendsThemAndStoresItAsBought()
    {
        // The red ball costs 50: 100 fruits before, 50 after, and a -50 animation.
        Offer("colorBallRed", 100, "Unlock!");
        Client.Do("click " + Menu + "UnlockPanel/Window/Unlock");
        Assert.Equal("50", Client.Text(Menu + "Fruits/Count"));
        Assert.Equal(50, PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS));
        Assert.Equal(1, PlayerPrefs.GetInt("colorBallRed"));
        Assert.False(Client.Shown(Menu + "UnlockPanel"));
        Assert.False(Client.Shown(Menu + "ShopPanel/Balls/List/colorBallRed/Locked"));
        Assert.Equal("-50", Client.Text(Menu + "FruitsAnimation(Clone)/Text"));
        Close(Menu + "ShopPanel");
    }

    [Fact]
    public void WithoutEnoughFruitsTheUnlockButtonRefuses()
    {
        // With 30 fruits the button shows the refusal text and cannot be clicked; closing the
        // window leaves the fruits and the ball unchanged.
        Offer("colorBallGreen", 30, "Not enought fruits!");
        Assert.False(Commands.Find(Menu + "UnlockPanel/Window/Unlock").GetComponent<Button>().interactable);
        Close(Menu + "UnlockPanel", "Window/CloseButton");
        Assert.True(Client.Shown(Menu + "ShopPanel"));
        Assert.Equal(30, PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS));
        Assert.Equal(0, PlayerPrefs.GetInt("colorBallGreen"));
        Close(Menu + "ShopPanel");
        Assert.True(Client.Shown(Menu + "MainPanel"));
    }

    [Fact]
    public void ABoughtBallIsSelectedOnClickAndThePreviousOneDemoted()
    {
        // Both balls are bought; clicking the default ball first makes it the selected one, so
        // previous is the ball that selecting the blue one must demote.
        PlayerPrefs.SetInt("defaultBall", 1);
        PlayerPrefs.SetInt("colorBallBlue", 1);
        OpenShop(0);
        Client.Do("click " + Menu + "ShopPanel/Balls/List/defaultBall");
        var previous = ShopElementsInit.currentBall;
        Client.Do("click " + Menu + "ShopPanel/Balls/List/colorBallBlue");
        // Selecting writes 2 for the new ball and 1 back for the previous one, and stores index 2
        // as the selected ball, in the lobby properties and in the scroll view; the 3D shop ball
        // turns blue.
        Assert.Equal(2, PlayerPrefs.GetInt("colorBallBlue"));
        Assert.Equal(1, PlayerPrefs.GetInt(previous.stringName));
        Assert.False(previous.selected.activeSelf);
        Assert.True(Client.Shown(Menu + "ShopPanel/Balls/List/colorBallBlue/Selected"));
        Assert.Equal(2, PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_BALL));
        Assert.Equal("2", LobbyInfo.properties[LobbyInfo.BALL_INDEX_PROPERTY]);
        Assert.Equal(2, Commands.Find(Menu + "ShopPanel/Balls/List").GetComponent<SideScrollView>().SelectedIndex);
        Assert.Equal(new Color(0, 0, 1), Menu3DShopBall.ball.GetComponent<Renderer>().material.color);
        Close(Menu + "ShopPanel");
    }

    /// <summary>Shown on the first run (streak 1) and a day later (streak kept); after two days the streak starts again; not twice a day.</summary>
    [Theory]
    [InlineData(null, 0, 1, 20)]
    [InlineData(1, 3, 3, 60)]
    [InlineData(2, 4, 1, 20)]
    [InlineData(0, 2, 2, 0)]
    public void TheDailyRewardShowsByTheDaysSinceTheLastClaim(int? daysAgo, int streak, int day, int reward)
    {
        // Rows: no prefs at all gives day 1 and 20 fruits; one day after a claim with streak 3
        // gives day 3 and 60; two days resets to day 1 and 20; the same day shows nothing.
        if (daysAgo == null)
            PlayerPrefs.DeleteAll();
        else
            PlayerPrefs.SetString(PlayerPrefsConstants.LAST_DAY, Convert.ToString(DateTime.Now.AddDays(-daysAgo.Value)));
        // The streak and fruits are set after the day, and 25 frames give the menu time to decide
        // whether to show the reward.
        PlayerPrefs.SetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK, streak);
        PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, 100);
        Master.Frames(25);
        if (reward == 0)
        {
            Assert.False(Client.Shown(Menu + "DailyReward"));
            return;
        }
        Assert.True(Client.Shown(Menu + "DailyReward"));
        Assert.True(Client.Shown(Menu + "DailyReward/Days/Day" + day + "/Claimed"));
        Client.Do("click " + Menu + "DailyReward/Claim");
        // Claiming adds the reward to the 100 fruits, e.g. 160 on the streak-3 row, and stores the
        // shown day plus one as the streak.
        Assert.Equal((100 + reward).ToString(), Client.Text(Menu + "Fruits/Count"));
        Assert.Equal(day + 1, PlayerPrefs.GetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK));
        Master.Frames(25);
        Assert.False(Client.Shown(Menu + "DailyReward"));
    }

    [Fact]
    public void TheHolePickerShowsTheStarsStoredForEachHoleOfTheChosenMap()
    {
        // Hole 3 has 2 stars on map 0 and 3 on map 1, so the picker is read once per map.
        PlayerPrefs.SetInt("Level0_Hole3", 2);
        PlayerPrefs.SetInt("Level1_Hole3", 3);
        Client.Do("click " + Menu + "MainPanel/Play");
        Client.Do("click " + Menu + "PlayPanel/Training");
        // On map 0, hole 3 reads star, star, empty, and picking Hole3 gives label 3, start hole 3
        // and one hole. On map 1, picking All gives label ALL, start hole 1 and 18 holes.
        PickHole(new[] { "star", "star", "empty" }, "Hole3", "3", (3, 1));
        PickMap("Map1");
        PickHole(new[] { "star", "star", "star" }, "All", "ALL", (1, 18));
        PickMap("Map0");
        Close(Menu + "Challenge", "Window/CloseButton");
        Close(Menu + "PlayPanel");
    }

    /// <summary>Opens the training window's hole picker, reads hole 3's stars, picks a hole and reads the choice.</summary>
    private static void PickHole(string[] stars, string hole, string label, (int, int) choice)
    {
        Client.Do("click " + Menu + "Challenge/Window/Holes");
        Master.Frames(25);
        Assert.Equal(stars, Stars(3));
        Client.Do("click " + Menu + "HolePicker/Window/" + hole);
        Assert.False(Client.Shown(Menu + "HolePicker"));
        Assert.Equal(label, Client.Text(Menu + "Challenge/Window/Holes/Text"));
        // The tuple is compared whole against the map manager's startHole and pocetJamiek.
        Assert.Equal(choice, (MapManager.singleton.startHole, MapManager.singleton.pocetJamiek));
    }

    private static void PickMap(string map)
    {
        Client.Do("click " + Menu + "Challenge/Window/Map");
        Client.Do("click " + Menu + "MapPanel/Window/List/" + map);
        Assert.False(Client.Shown(Menu + "MapPanel"));
        // The map button's image takes the chosen map's sprite, named as the map in lower case.
        Assert.Equal(map.ToLower(), Commands.Find(Menu + "Challenge/Window/Map").GetComponent<Image>().sprite.name);
    }

    /// <summary>Another map chosen while the hole picker's images of the last one still load: the load starts again for it alone.</summary>
    [Fact]
    public void ChoosingAnotherMapWhileTheHoleImagesLoadLoadsThemOnce()
    {
        Client.Do("click " + Menu + "MainPanel/Play");
        Client.Do("click " + Menu + "PlayPanel/Training");
        PickMap("Map1");
        // Map2 is picked right after Map1, while its hole images may still load; the errors text
        // must then hold no MapManager error.
        PickMap("Map2");
        Master.Frames(25);
        Assert.DoesNotContain("MapManager", Client.Text("Canvas/Errors"));
        PickMap("Map0");
        Master.Frames(25);
        Close(Menu + "Challenge", "Window/CloseButton");
        Close(Menu + "PlayPanel");
    }

    private static string[] Stars(int hole)
    {
        // Only active star images count, so the array holds one sprite name per star shown.
        return Array.ConvertAll(Commands.Find(Menu + "HolePicker/Window/Hole" + hole + "/Stars").GetComponentsInChildren<Image>(false), i => i.sprite.name);
    }

    [Fact]
    public void FruitsGainedWhileTheMenuIsHiddenAreAnimatedWhenItShowsAgain()
    {
        // Waits for any earlier fruit animation to go, so the one checked afterwards is new.
        Master.Until(() => !Client.Shown(Menu + "FruitsAnimation(Clone)"));
        MenuPanelManager.singleton.HideMenu();
        // With the menu hidden the gain is not animated; showing the menu plays it as +10.
        CurrencyManager.instance.AddFruits(10);
        Assert.False(Client.Shown(Menu + "FruitsAnimation(Clone)"));
        MenuPanelManager.singleton.ShowMenu();
        Master.Until(() => Client.Shown(Menu + "FruitsAnimation(Clone)"));
        Assert.Equal("+10", Client.Text(Menu + "FruitsAnimation(Clone)/Text"));
    }

    /// <summary>Back from the shop while the menu camera still travels there: it comes back to where it was and its animator runs again.</summary>
    [Fact]
    public void BackFromTheShopBeforeTheCameraArrivesReturnsIt()
    {
        var camera = Kamera3DMenu.singleton;
        var start = camera.transform.position;
        // The shop point is moved 10 units away and the camera slowed to 0.5, so the camera is
        // still travelling when the shop closes; both are put back at the end.
        camera.shopPointForCamera.position = start + new Vector3(10, 0, 0);
        camera.rychlostPrePoziciu = 0.5f;
        OpenShop(0);
        // The animator is off while the camera heads for the shop; closing the shop must turn it
        // back on and bring the camera within 0.1 of where it started.
        Assert.False(camera.animator.enabled);
        Close(Menu + "ShopPanel");
        Master.Until(() => camera.animator.enabled, 5);
        Assert.True(Vector3.Distance(start, camera.transform.position) < 0.1f);
        camera.rychlostPrePoziciu = 0;
        camera.shopPointForCamera.position = start;
    }

    /// <summary>The friends header's arrow: collapsed hides the friends and request lists, expanded shows only the ones holding rows.</summary>
    [Fact]
    public void TheFriendsHeaderCollapsesItsListsAndExpandsOnlyTheFilledOnes()
    {
        // An empty Row makes the friends list a filled one, while the request list stays empty and
        // so never shows.
        var row = Ui.Object("Row", Commands.Find(Menu + "Friends/List").transform);
        var shown = new bool[2];
        // Two clicks toggle the header: the arrow reads 0 degrees while the list is shown and 90
        // while hidden, and the two states must differ.
        for (int i = 0; i < 2; i++)
        {
            Client.Do("click " + Menu + "Friends/Online");
            shown[i] = Client.Shown(Menu + "Friends/List");
            Assert.Equal(shown[i] ? 0 : 90, Mathf.RoundToInt(Commands.Find(Menu + "Friends/Online/Arrow").transform.eulerAngles.z));
            Assert.False(Client.Shown(Menu + "Friends/RequestList"));
        }
        Assert.NotEqual(shown[0], shown[1]);
        // The extra frame lets the destroyed row be removed before the next test.
        UnityEngine.Object.Destroy(row);
        Master.Frames(1);
    }

    /// <summary>Two runs of `host client` on one PlayerPrefs file: the second shows the first one's settings.</summary>
    [Fact]
    public void EachSettingSurvivesARestartOfTheClient()
    {
        var prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "minigolf-test-settings.prefs");
        System.IO.File.Delete(prefs);
        // The first run switches the control scheme, sets sensitivity to 70 and mutes sound and
        // music. The second run only prints the main and options panels, which must show those
        // values.
        Run(prefs, "click Canvas/Menu/MainPanel/Options\nclick Canvas/Menu/OptionsPanel/Controls/Next\n" +
            "type Canvas/Menu/OptionsPanel/Sensitivity 70\nclick Canvas/Menu/MainPanel/Sound\nclick Canvas/Menu/MainPanel/Music\nquit\n");
        var shown = Run(prefs, "wait 0.2\nshow Canvas/Menu/MainPanel\nclick Canvas/Menu/MainPanel/Options\nwait 0.2\nshow Canvas/Menu/OptionsPanel\nquit\n");
        Assert.Matches("Sound .*<muted>", shown);
        Assert.Matches("Music .*<muted>", shown);
        Assert.Contains("Scheme \"Buttons\"", shown);
        Assert.Contains("Sensitivity [70]", shown);
        Assert.Contains("Value \"70\"", shown);
    }

    /// <summary>In `host client` (its menu the active scene): Escape closes the top window, goes back from a panel, and on the main panel opens the quit window.</summary>
    [Fact]
    public void EscapeClosesAWindowGoesBackOrOpensTheQuitWindow()
    {
        var prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "minigolf-test-escape.prefs");
        // The prefs give 10 fruits, too few for the red ball, and a last day of now, written
        // URL-escaped, so no daily reward appears.
        System.IO.File.WriteAllText(prefs, "fruits=10\nlastDay=" + Uri.EscapeDataString(Convert.ToString(DateTime.Now)) + "\n");
        var shown = Run(prefs, "key Escape\nwait 0.2\nshow Canvas/Menu/Quit\nkey Escape\nwait 0.2\nshow Canvas/Menu/Quit\n" +
            "click Canvas/Menu/MainPanel/Shop\nclick Canvas/Menu/ShopPanel/Balls/List/colorBallRed\nshow Canvas/Menu/UnlockPanel\n" +
            "key Escape\nwait 0.2\nshow Canvas/Menu/UnlockPanel\nshow Canvas/Menu/ShopPanel\n" +
            "key Escape\nwait 0.3\nshow Canvas/Menu/ShopPanel\nshow Canvas/Menu/MainPanel\nquit\n");
        // show prints a window's name only while it is shown, so the expected order means: the
        // first Escape opened Quit and the second closed it, Escape closed UnlockPanel but left
        // ShopPanel, and the last Escape went back to MainPanel.
        var shownWindows = Array.FindAll(shown.Split('\n'), line => Array.IndexOf(new[] { "Quit", "UnlockPanel", "ShopPanel", "MainPanel" }, line) >= 0);
        Assert.Equal(new[] { "Quit", "UnlockPanel", "ShopPanel", "MainPanel" }, shownWindows);
    }

    private static string Run(string prefs, string input)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var arg in new[] { typeof(ClientScene).Assembly.Location, "client", "--master", "127.0.0.1:1", "--prefs", prefs })
            start.ArgumentList.Add(arg);
        using (var process = Process.Start(start))
        {
            // All input is written and stdin closed before the output is read to its end, and the
            // client then has up to 30 seconds to exit.
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(30000));
            return output;
        }
    }
}

/// <summary>Escape on the main panel after the menu came back to it from the play panel: the quit window.</summary>
[Collection("training")]
public class MenuEscapeTests
{
    [Fact]
    public void EscapeAfterATrainingOrTheQueuesSwitchToTheMainPanelOpensTheQuitWindow()
    {
        // A training is run to its end first; then Escape is checked on the main panel, and again
        // after opening the play panel and switching back in code.
        using (Training.Create()) { }
        EscapeOpensTheQuitWindow();
        Client.Do("click Canvas/Menu/MainPanel/Play");
        // As entering the ranked queue does.
        MenuPanelManager.singleton.SwitchToMainPanel();
        EscapeOpensTheQuitWindow();
    }

    private static void EscapeOpensTheQuitWindow()
    {
        Client.Do("key Escape");
        Master.Frames(3);
        Assert.True(Client.Shown("Canvas/Menu/Quit"));
        Client.Do("click Canvas/Menu/Quit/Window/CloseButton");
        Master.Frames(2);
    }
}
