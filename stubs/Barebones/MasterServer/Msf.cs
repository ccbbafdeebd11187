// Stand-in for the master-server framework's facade: Msf (connection, clients, server helpers, events, args, security), op codes, dictionary keys, Logs, SceneField.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Barebones.Logging;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    /// <summary>
    /// Imitates the master-server framework's static entry point: one client socket is created once
    /// and handed to the client, server and security helpers, so all of them share that connection.
    /// Messages are built through MessageHelper, and database accessors are kept in a dictionary
    /// keyed by interface type. A fired event runs its handlers in subscription order against one
    /// new promise, which the caller gets back. Arguments are read from this process's command line
    /// on every access, with fixed defaults when a flag is absent. The AES key is agreed with the
    /// master once per connection; callers that ask while the exchange is running share its result,
    /// and the key is cleared on disconnect.
    /// </summary>
    public static class Msf
    {
        /// <summary>The one connection to the master server (clients and game servers).</summary>
        public static IClientSocket Connection { get; } = new ClientSocketTcp();
        public static MsfClient Client { get; } = new MsfClient(Connection);
        public static MsfServer Server { get; } = new MsfServer(Connection);
        public static MsfCreate Create { get; } = new MsfCreate();
        public static EventsChannel Events { get; } = new EventsChannel();
        public static MsfArgs Args { get; } = new MsfArgs();
        public static MsfSecurity Security { get; } = new MsfSecurity(Connection);

        public static class EventNames
        {
            public const string ShowDialogBox = "ShowDialogBox";
            public const string ShowLoading = "ShowLoading";
        }
    }

    public class MsfClient
    {
        public IClientSocket Connection { get; }
        public MsfAuthClient Auth { get; }
        public MsfLobbiesClient Lobbies { get; }
        public MsfRoomsClient Rooms { get; }
        public MsfMatchmakerClient Matchmaker { get; }

        public MsfClient(IClientSocket connection)
        {
            Connection = connection;
            Auth = new MsfAuthClient(connection);
            Lobbies = new MsfLobbiesClient(connection);
            Rooms = new MsfRoomsClient(connection);
            Matchmaker = new MsfMatchmakerClient(connection);
        }
    }

    public class MsfServer
    {
        public DbAccessors DbAccessors { get; } = new DbAccessors();
        public MsfRoomsServer Rooms { get; }
        public MsfServer(IClientSocket connection) { Rooms = new MsfRoomsServer(connection); }
    }

    public class MsfCreate
    {
        public BmLogger Logger(string name) { return new BmLogger(name); }
        public IMessage Message(short opCode) { return MessageHelper.Create(opCode); }
        public IMessage Message(short opCode, byte[] data) { return MessageHelper.Create(opCode, data); }
        public IMessage Message(short opCode, string data) { return MessageHelper.Create(opCode, data); }
        public IMessage Message(short opCode, int data) { return MessageHelper.Create(opCode, data); }
        public IMessage Message(short opCode, ISerializablePacket packet) { return MessageHelper.Create(opCode, packet); }
    }

    /// <summary>Registry of database accessors by interface type.</summary>
    public class DbAccessors
    {
        private readonly Dictionary<Type, object> accessors = new Dictionary<Type, object>();
        public void SetAccessor<T>(object accessor) { accessors[typeof(T)] = accessor; }
        public T GetAccessor<T>() where T : class { return accessors.TryGetValue(typeof(T), out var a) ? a as T : null; }
    }

    /// <summary>Named events with optional promises (dialogs, loading indicators).</summary>
    public class EventsChannel
    {
        public class Promise
        {
            private Action<Promise> finished;
            public bool IsFinished { get; private set; }

            public void Subscribe(Action<Promise> onFinish) { if (IsFinished) onFinish(this); else finished += onFinish; }

            public void Finish(object result = null)
            {
                if (IsFinished) return;
                IsFinished = true;
                finished?.Invoke(this);
            }
        }

        private readonly Dictionary<string, List<Action<Promise, object>>> handlers = new Dictionary<string, List<Action<Promise, object>>>();

        public void Subscribe(string name, Action<object> handler) { Subscribe(name, (p, arg) => handler(arg)); }

        public void Subscribe(string name, Action<Promise, object> handler)
        {
            if (!handlers.TryGetValue(name, out var list)) handlers[name] = list = new List<Action<Promise, object>>();
            list.Add(handler);
        }

        public void Fire(string name, object arg = null) { FireWithPromise(name, arg); }

        public Promise FireWithPromise(string name, object arg = null)
        {
            var promise = new Promise();
            if (handlers.TryGetValue(name, out var list))
                foreach (var handler in list.ToArray()) handler(promise, arg);
            return promise;
        }
    }

    /// <summary>Command-line arguments of this process (the spawner passes the master address, spawn id/code and ports).</summary>
    public class MsfArgs
    {
        public class ArgNames
        {
            public string MasterIp = "-msfMasterIp";
            public string MasterPort = "-msfMasterPort";
            public string MachineIp = "-msfMachineIp";
            public string SpawnId = "-msfSpawnId";
            public string SpawnCode = "-msfSpawnCode";
            public string AssignedPort = "-msfAssignedPort";
            public string GamePort = "-msfGamePort";
            public string Version = "-version";
        }

        public ArgNames Names { get; } = new ArgNames();

        private static string[] All => Environment.GetCommandLineArgs();

        public bool IsProvided(string name) { return IndexOf(name) >= 0; }

        /// <summary>The value after "name" (or after "-name" when name has no leading dash); null if absent.</summary>
        public string ExtractValue(string name, string defaultValue = null)
        {
            int i = IndexOf(name);
            return i >= 0 && i + 1 < All.Length ? All[i + 1] : defaultValue;
        }

        public int ExtractValueInt(string name, int defaultValue = -1)
        {
            return int.TryParse(ExtractValue(name), out var v) ? v : defaultValue;
        }

        private int IndexOf(string name)
        {
            var all = All;
            int i = Array.IndexOf(all, name);
            return i >= 0 || name.StartsWith("-") ? i : Array.IndexOf(all, "-" + name);
        }

        public string MasterIp => ExtractValue(Names.MasterIp, "127.0.0.1");
        public int MasterPort => ExtractValueInt(Names.MasterPort, 5000);
        public string MachineIp => ExtractValue(Names.MachineIp, "127.0.0.1");
        public int SpawnId => ExtractValueInt(Names.SpawnId, -1);
        public string SpawnCode => ExtractValue(Names.SpawnCode);
        public int AssignedPort => ExtractValueInt(Names.AssignedPort, -1);
        public int GamePort => ExtractValueInt(Names.GamePort, -1);
        public float GwfVersion => float.Parse(ExtractValue(Names.Version, "0").TrimEnd('f', 'F'), CultureInfo.InvariantCulture);
    }

    /// <summary>AES with a key agreed per connection: the client sends a random key encrypted with the master's RSA key.</summary>
    public class MsfSecurity
    {
        private readonly IClientSocket connection;
        private string aesKey;
        private List<Action<string>> waiting;

        public MsfSecurity(IClientSocket connection)
        {
            this.connection = connection;
            connection.Disconnected += () => { aesKey = null; waiting = null; };
        }

        /// <summary>Calls back with this connection's key (null on failure), setting it up with the master first if needed.</summary>
        public void GetAesKey(Action<string> callback)
        {
            if (aesKey != null) { callback(aesKey); return; }
            if (waiting != null) { waiting.Add(callback); return; }
            var callbacks = waiting = new List<Action<string>> { callback };
            Action<string> done = key => { if (waiting == callbacks) waiting = null; aesKey = key; foreach (var c in callbacks) c(key); };
            connection.SendMessage(MsfOpCodes.AesKeyRequest, (status, response) =>
            {
                if (status != ResponseStatus.Success) { done(null); return; }
                var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
                byte[] encrypted;
                using (var rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(response.AsBytes(), out _);
                    encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(key), RSAEncryptionPadding.OaepSHA256);
                }
                connection.SendMessage(MsfOpCodes.AesKeyExchange, encrypted, (s, r) => done(s == ResponseStatus.Success ? key : null));
            });
        }

        public byte[] EncryptAES(byte[] data, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                var ms = new MemoryStream();
                ms.Write(aes.IV, 0, aes.IV.Length);
                var cipher = aes.EncryptCbc(data, aes.IV);
                ms.Write(cipher, 0, cipher.Length);
                return ms.ToArray();
            }
        }

        public byte[] DecryptAES(byte[] data, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            }
        }
    }

    /// <summary>The framework's own message codes (the project's codes live in MsgOperationCode).</summary>
    public static class MsfOpCodes
    {
        public const short AesKeyRequest = 32001, AesKeyExchange = 32002, LogIn = 32003;
        public const short RegisterRoom = 32010, GetRoomAccess = 32011;
        public const short CreateLobby = 32012, JoinLobby = 32013, LeaveLobby = 32014, SetMyProperties = 32015,
            SetLobbyReady = 32016, StartLobbyGame = 32017, GetLobbyRoomAccess = 32018, LobbySendChat = 32019,
            LobbyMemberJoined = 32020, LobbyChanged = 32021, LobbyChatMessage = 32022;
        public const short FindGames = 32023;
    }

    public static class MsfDictKeys
    {
        public const string LobbyName = "lobbyName";
        public const string LobbyFactoryId = "lobbyFactoryId";
        public const string LobbyId = "lobbyId";
        public const string SceneName = "sceneName";
    }

    /// <summary>The shared default logger.</summary>
    public static class Logs
    {
        public static readonly BmLogger Logger = new BmLogger("Logs") { LogLevel = LogLevel.All };
        public static void Info(object message) { Logger.Info(message); }
        public static void Warn(object message) { Logger.Warn(message); }
        public static void Error(object message) { Logger.Error(message); }
    }

    /// <summary>A scene reference set in the inspector (here: by the host).</summary>
    [Serializable]
    public class SceneField
    {
        public string SceneName;
        public SceneField() { }
        public SceneField(string sceneName) { SceneName = sceneName; }
        public static implicit operator string(SceneField field) { return field.SceneName; }
    }
}
