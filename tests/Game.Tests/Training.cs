using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("TrainingLast", "Game.Tests")]

/// <summary>
/// Runs the training collection last: it resets the engine for a menu of its own (offline) and
/// its levels replace the scene, so it comes after the tests sharing the master and its client.
/// </summary>
public class TrainingLast : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName == "training");
}

/// <summary>
/// A training as the player makes it: the client's menu scene as the host builds it, after Play
/// offline (no master is reached), then Play, Training, a hole and Create by typed clicks. A level
/// replaces the scene, so these tests run in their own collection; Dispose leaves for the menu.
/// </summary>
public class Training : IDisposable
{
    public const string Gui = "GUI(Clone)/";
    private static bool built;

    public static Training Create(string hole = "Hole1", int controls = 0)
    {
        Menu();
        if (ControlsController.actualControlsIndex != controls)
            Client.Do("click Canvas/Menu/OptionsPanel/Controls/Next");
        Client.Do("click Canvas/Menu/MainPanel/Play");
        Client.Do("click Canvas/Menu/PlayPanel/Training");
        Client.Do("click Canvas/Menu/Challenge/Window/Holes");
        Client.Do("click Canvas/Menu/HolePicker/Window/" + hole);
        return Start("click Canvas/Menu/Challenge/Window/Create");
    }

    /// <summary>Carries out the line that starts the level and waits for the ball to rest at its start.</summary>
    public static Training Start(string line)
    {
        Client.Do(line);
        Master.Until(() => RoundManager.singleton != null && RoundManager.singleton.players != null && RoundManager.singleton.players.Count == 1);
        Rest();
        return new Training();
    }

    /// <summary>The menu after Play offline, built at the first call.</summary>
    public static void Menu()
    {
        if (!built)
        {
            built = true;
            EngineHost.Reset();
            EngineHost.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "minigolf-test-training.prefs");
            PlayerPrefs.DeleteAll();
            ClientScene.Register(Settings.Parse(new[] { "client", "--master", "127.0.0.1:5299" }));
            SceneManager.LoadScene(ClientScene.Name);
            Master.Until(() => Client.Dialog == "Can't connect to server", 60);
            Client.Do("click Canvas/DialogBox/Button2");
            Client.Do("click Canvas/Menu/DailyReward/Claim");
        }
    }

    public static Transform Ball => PlayerReferences.localPlayer.transform.Find("Ball");

    /// <summary>Drags from the ball (the screen's middle) by (dx, dy) pixels and lets go: the ball goes the other way.</summary>
    public static void Drag(float dx, float dy)
    {
        Client.Do("touch began 960 540");
        Master.Frames(2);
        Client.Do("touch moved " + (960 + dx) + " " + (540 + dy));
        Master.Frames(2);
        Client.Do("touch ended " + (960 + dx) + " " + (540 + dy));
        Master.Frames(2);
    }

    /// <summary>Waits for the ball to come to rest on the track, ready for the next shot.</summary>
    public static void Rest()
    {
        Master.Frames(25);
        Master.Until(() => Ball.GetComponent<Rigidbody>().velocity.magnitude < 0.05f && ClickRenderLineScript.singleton.enabled);
    }

    /// <summary>How many of the stars panel's three stars are full, once all three are shown.</summary>
    public static int Stars()
    {
        Master.Until(() => Client.Shown(Gui + "EndStars/Stars/Star3"));
        int full = 0;
        for (int i = 1; i <= 3; i++)
            if (Commands.Find(Gui + "EndStars/Stars/Star" + i + "/Image").GetComponent<UnityEngine.UI.Image>().sprite.name == "star")
                full++;
        return full;
    }

    public void Dispose()
    {
        if (!Client.Shown("GUI(Clone)"))
            return;
        Client.Do("key Escape");
        Master.Frames(20);
        Client.Do("click " + Gui + "InGameMenu/Main/Leave");
        Master.Until(() => Client.Shown("Canvas/Menu/MainPanel") && !Client.Shown("GUI(Clone)"));
    }
}
