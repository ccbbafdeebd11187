using System;
using System.IO;
using Barebones.MasterServer;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The client's menu scene as the host builds it, loaded once into the test process beside the
/// master (one process holds one engine) and driven by typed commands. A test signs in under a
/// name; Dispose answers the open dialogs and goes offline, so the next test signs in afresh.
/// </summary>
public class Client : IDisposable
{
    public const string Menu = "Canvas/Menu/";
    private static bool built;
    private static readonly StringWriter output = new StringWriter();
    private static readonly Commands commands = new Commands(output);

    /// <summary>Signs in with this Play Games name and waits for the login to reach the menu.</summary>
    public static Client LogIn(string name)
    {
        var client = Start(name);
        Master.Until(() => Text(Menu + "Friends/Username") == name && Text(Menu + "Friends/Status") == "Online");
        return client;
    }

    /// <summary>Starts the client (or goes online again) with this Play Games name, null for none.</summary>
    public static Client Start(string name, int port = Master.Port)
    {
        if (!built)
        {
            built = true;
            EngineHost.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "minigolf-test-client.prefs");
            ClientScene.Register(Settings.Parse(new[] { "client", "--master", "127.0.0.1:" + port, "--name", name ?? "" }));
            SceneManager.LoadScene(ClientScene.Name, LoadSceneMode.Additive);
        }
        else
        {
            PlayGamesPlatform.PlayerName = name;
            ReklamySkript.aktivovane = false;
            MSFClientController.singleton.ServerPort = port;
            Do("click " + Menu + "MainPanel/GoOnline");
        }
        return new Client();
    }

    /// <summary>The menu without a master: a first start finds no master (port 1) and plays offline.</summary>
    public static Client Offline()
    {
        if (!built)
        {
            Start(null, 1);
            Answer("Can't connect to server", "Play offline");
        }
        return new Client();
    }

    /// <summary>Carries out a typed line; the line must reach its object.</summary>
    public static void Do(string line)
    {
        output.GetStringBuilder().Clear();
        commands.Execute(line);
        Assert.Equal("", output.ToString());
    }

    /// <summary>Two players who are friends already.</summary>
    public static void Befriend(string a, string b)
    {
        Master.Sql("INSERT INTO users (username) VALUES (@a), (@b)", ("@a", a), ("@b", b));
        Master.Sql("INSERT INTO friends SELECT x.id, y.id FROM users x, users y WHERE x.username = @a AND y.username = @b", ("@a", a), ("@b", b));
    }

    public static string Text(string path) => Commands.Find(path).GetComponent<Text>().text;

    public static bool Shown(string path)
    {
        try { return Commands.Find(path).activeInHierarchy; }
        catch (ArgumentException) { return false; }
    }

    public static string Dialog => Shown("Canvas/DialogBox") ? Text("Canvas/DialogBox/Message") : null;

    public static string Loading => Shown("Canvas/Loading") ? Text("Canvas/Loading/Message") : null;

    /// <summary>Waits for a dialog with this text and clicks its button with this label.</summary>
    public static void Answer(string message, string button)
    {
        try { Master.Until(() => Dialog == message); }
        catch (Exception e) { throw new Exception("dialog: " + Dialog + ", loading: " + Loading, e); }
        Assert.True(Click(button), "no button " + button);
    }

    private static bool Click(string button)
    {
        for (int i = 1; i <= 3; i++)
            if (Shown("Canvas/DialogBox/Button" + i) && Text("Canvas/DialogBox/Button" + i + "/Text") == button)
            {
                Do("click Canvas/DialogBox/Button" + i);
                return true;
            }
        return false;
    }

    public void Dispose()
    {
        for (int i = 0; i < 10 && Dialog != null; i++)
            if (!Click("Play offline") && !Click("Offline") && !Click("Close") && !Click("Ok"))
                Do("click Canvas/DialogBox/Button1");
        if (Shown(Menu + "Waiting"))
            Do("click " + Menu + "Waiting/CloseButton");
        MSFClientController.singleton.GoToStateOffline();
        Master.Until(() => !Msf.Connection.IsConnected);
        Master.Frames(3);
    }
}
