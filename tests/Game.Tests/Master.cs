using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Barebones.MasterServer;
using Barebones.Networking;
using MySql.Data.MySqlClient;
using UnityEngine;
using Xunit;

/// <summary>
/// One master server for the test run, built by the host's scene builder and started as the
/// operator does (typed fields, Start), against the test database.
/// </summary>
public class Master
{
    public const int Port = 5610;
    public static readonly string Db = Environment.GetEnvironmentVariable("MINIGOLF_TEST_DB")
        ?? "Server=127.0.0.1;Database=minigolf_test;Uid=minigolf;Pwd=minigolf;Allow User Variables=True";
    public readonly List<string> Log = new List<string>();

    public Master()
    {
        Application.logMessageReceived += (text, stack, type) => { lock (Log) Log.Add(text); };
        EngineHost.Reset();
        MasterScene.Build(Settings.Parse(new[] { "master", "--db", Db }));
        var commands = new Commands(Console.Out);
        Frames(3);
        commands.Execute("type Canvas/ServerStarter/Players 2");
        commands.Execute("type Canvas/ServerStarter/Port " + Port);
        commands.Execute("click Canvas/ServerStarter/Start");
        Until(() => MasterServerBehaviour.IsMasterRunning);
        Frames(3);
    }

    public T Module<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>Runs frames (a twentieth of a second of game time each) until the condition holds.</summary>
    public static void Until(Func<bool> condition, double seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting");
            EngineHost.RunFrame(0.05f);
            Thread.Sleep(2);
        }
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.RunFrame(0.05f);
            Thread.Sleep(2);
        }
    }

    /// <summary>
    /// Points the spawner at a script that only writes down its arguments, one a line, so a test
    /// reads what a game server would have been started with and plays that game server itself.
    /// </summary>
    public static void RecordSpawns()
    {
        var script = Path.Combine(Path.GetTempPath(), "minigolf-test-spawn.sh");
        File.WriteAllText(script, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done >> \"$0.log\"\necho END >> \"$0.log\"\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        File.Delete(script + ".log");
        SpawnersModule.SpawnCommand = script;
        SpawnersModule.SpawnCommandArgs = "";
    }

    /// <summary>The arguments of each recorded spawn, by name without the leading '-'.</summary>
    public static List<Dictionary<string, string>> Spawns()
    {
        var log = Path.Combine(Path.GetTempPath(), "minigolf-test-spawn.sh.log");
        var spawns = new List<Dictionary<string, string>>();
        if (!File.Exists(log))
            return spawns;
        var args = new Dictionary<string, string>();
        var lines = File.ReadAllLines(log);
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i] == "END") { spawns.Add(args); args = new Dictionary<string, string>(); }
            else { args[lines[i].TrimStart('-')] = lines[i + 1]; i++; }
        }
        return spawns;
    }

    /// <summary>Empties the tables and sets the server status (0 open, 1 maintenance).</summary>
    public static void ClearDatabase(int status = 0)
    {
        Sql("DELETE FROM friends; DELETE FROM requests; DELETE FROM users; UPDATE status SET status = @status", ("@status", status));
    }

    public static object Sql(string sql, params (string name, object value)[] parameters)
    {
        using (var connection = new MySqlConnection(Db))
        using (var command = new MySqlCommand(sql, connection))
        {
            connection.Open();
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }
    }
}

[CollectionDefinition("master")]
public class MasterCollection : ICollectionFixture<Master> { }

/// <summary>
/// A player's connection to the master, as the client makes it: a socket, the framework's
/// encrypted login by name, and the messages the master pushes to it.
/// </summary>
public class Player : IDisposable
{
    public readonly IClientSocket Socket = new ClientSocketTcp();
    public readonly MsfAuthClient Auth;
    public readonly List<IIncommingMessage> Pushed = new List<IIncommingMessage>();
    public AccountInfoPacket Account;

    public Player()
    {
        Socket.Connect("127.0.0.1", Master.Port);
        Master.Until(() => Socket.IsConnected);
        Auth = new MsfAuthClient(Socket);
    }

    /// <summary>Connects and logs in; the error text when the login is refused.</summary>
    public static Player LogIn(string name, out string error)
    {
        var player = new Player();
        error = player.TryLogIn(name);
        return player;
    }

    public static Player LogIn(string name)
    {
        var player = LogIn(name, out var error);
        Assert.Null(error);
        return player;
    }

    public string TryLogIn(string name)
    {
        string error = null;
        bool done = false;
        Auth.LogIn(name, (account, e) => { Account = account; error = e; done = true; });
        Master.Until(() => done);
        return error;
    }

    /// <summary>Records what the master pushes under these codes.</summary>
    public Player Listen(params short[] opCodes)
    {
        foreach (var code in opCodes)
            Socket.SetHandler(code, message => Pushed.Add(message));
        return this;
    }

    public IIncommingMessage Request(IMessage message, out ResponseStatus status)
    {
        IIncommingMessage reply = null;
        ResponseStatus got = ResponseStatus.Default;
        Socket.SendMessage(message, (s, response) => { got = s; reply = response; });
        Master.Until(() => reply != null);
        status = got;
        return reply;
    }

    public IIncommingMessage Request(IMessage message)
    {
        var reply = Request(message, out var status);
        Assert.Equal(ResponseStatus.Success, status);
        return reply;
    }

    public List<T> Received<T>(short opCode, Func<T> packet) where T : ISerializablePacket
    {
        return Pushed.FindAll(m => m.OpCode == opCode).ConvertAll(m => m.Deserialize(packet()));
    }

    public void Dispose()
    {
        Socket.Disconnect();
        Master.Frames(3);
    }
}
