/*
 * The start: does the part Unity plays for these scripts. It reads the settings from the command
 * line, builds the scene of the chosen part in code, runs the frame loop and feeds it the typed
 * input (see Commands). Parts: master, client, gameserver (started by the master's spawner).
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var settings = Settings.Parse(args);
        EngineHost.PlayerPrefsPath = settings.PrefsPath;
        Application.quitting += () => Environment.Exit(0);
        switch (settings.Mode)
        {
            case "master":
                MasterScene.Build(settings);
                break;
            case "client":
                ClientScene.Register(settings);
                UnityEngine.SceneManagement.SceneManager.LoadScene(ClientScene.Loading);
                break;
            case "gameserver":
                // Its standard input is the master's: it reads none.
                GameServerScene.Build();
                Run(System.IO.TextReader.Null);
                return 0;
            default:
                Console.WriteLine("usage: host master [--port N] [--db CONNECTION] [--spawn COMMAND] [--prefs FILE]\n" +
                    "       host client [--master HOST:PORT] [--name NAME] [--prefs FILE]\n" +
                    "       host gameserver SPAWN-ARGUMENTS (the spawner's)");
                return 2;
        }
        Run(Console.In);
        return 0;
    }

    /// <summary>
    /// Runs frames at about 60 a second and carries out each typed line between two frames,
    /// until `quit`; the end of the input leaves the part running.
    /// </summary>
    public static void Run(System.IO.TextReader input)
    {
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        var commands = new Commands(Console.Out);
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.RunFrame((float)(now - last));
            last = now;
            if (now >= waitUntil)
            {
                if (lines.TryTake(out var line))
                {
                    double wait = commands.Execute(line);
                    if (wait < 0)
                        return;
                    waitUntil = now + wait;
                }
            }
            Thread.Sleep(16);
        }
    }
}
