// Stand-in for the master-server framework's rooms, game listing and spawner (starts game-server processes of the host on this machine).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Barebones.Logging;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace Barebones.MasterServer
{
    public enum GameInfoType { Unknown, Game, Lobby }

    public class GameInfoPacket : SerializablePacket
    {
        public int Id;
        public GameInfoType Type;
        public string Name;
        public bool IsPasswordProtected;
        public int MaxPlayers;
        public int OnlinePlayers;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Id); writer.Write((int)Type); writer.Write(Name); writer.Write(IsPasswordProtected);
            writer.Write(MaxPlayers); writer.Write(OnlinePlayers); writer.Write(Properties);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Id = reader.ReadInt32(); Type = (GameInfoType)reader.ReadInt32(); Name = reader.ReadString();
            IsPasswordProtected = reader.ReadBoolean(); MaxPlayers = reader.ReadInt32(); OnlinePlayers = reader.ReadInt32();
            Properties = reader.ReadDictionary() ?? new Dictionary<string, string>();
        }
    }

    public interface IGamesProvider
    {
        IEnumerable<GameInfoPacket> GetPublicGames(IPeer peer, Dictionary<string, string> filters);
    }

    /// <summary>What a game server registers; address, ports and spawn id default to this process's spawn arguments.</summary>
    public class RoomOptions : SerializablePacket
    {
        public string Name = "Unnamed";
        public string RoomIp = Msf.Args.MachineIp;
        public int RoomPort = Msf.Args.GamePort;
        public int AssignedPort = Msf.Args.AssignedPort;
        public int SpawnId = Msf.Args.SpawnId;
        public int MaxPlayers;
        public bool IsPublic;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Name); writer.Write(RoomIp); writer.Write(RoomPort); writer.Write(AssignedPort); writer.Write(SpawnId);
            writer.Write(MaxPlayers); writer.Write(IsPublic); writer.Write(Properties);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Name = reader.ReadString(); RoomIp = reader.ReadString(); RoomPort = reader.ReadInt32(); AssignedPort = reader.ReadInt32();
            SpawnId = reader.ReadInt32(); MaxPlayers = reader.ReadInt32(); IsPublic = reader.ReadBoolean();
            Properties = reader.ReadDictionary() ?? new Dictionary<string, string>();
        }
    }

    /// <summary>How a client reaches a room: address, UNET port (RoomPort), the game server's socket port (AssignedPort), scene.</summary>
    public class RoomAccessPacket : SerializablePacket
    {
        public int RoomId;
        public string RoomIp;
        public int RoomPort;
        public int AssignedPort;
        public string Token;
        public string SceneName;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(RoomId); writer.Write(RoomIp); writer.Write(RoomPort); writer.Write(AssignedPort); writer.Write(Token);
            writer.Write(SceneName); writer.Write(Properties);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            RoomId = reader.ReadInt32(); RoomIp = reader.ReadString(); RoomPort = reader.ReadInt32(); AssignedPort = reader.ReadInt32();
            Token = reader.ReadString(); SceneName = reader.ReadString(); Properties = reader.ReadDictionary() ?? new Dictionary<string, string>();
        }

        public override string ToString() { return $"[RoomAccess {RoomId} {RoomIp}:{RoomPort} assigned {AssignedPort} scene {SceneName}]"; }
    }

    /// <summary>A room registered with the master by a game server.</summary>
    public class RegisteredRoom
    {
        public int RoomId { get; }
        public IPeer Peer { get; }
        public RoomOptions Options { get; }
        public SpawnTask SpawnTask { get; internal set; }

        public RegisteredRoom(int roomId, IPeer peer, RoomOptions options) { RoomId = roomId; Peer = peer; Options = options; }

        /// <summary>
        /// The framework's RegisteredRoom asks the game server to confirm each access request and
        /// lets it issue the token. In this stub, access is given at once with a fresh random Guid
        /// token that is never sent to the room.
        /// </summary>
        public RoomAccessPacket CreateAccess(IPeer peer)
        {
            Options.Properties.TryGetValue(MsfDictKeys.SceneName, out var scene);
            if (scene == null) SpawnTask?.Options.TryGetValue(MsfDictKeys.SceneName, out scene);
            return new RoomAccessPacket
            {
                RoomId = RoomId, RoomIp = Options.RoomIp, RoomPort = Options.RoomPort, AssignedPort = Options.AssignedPort,
                Token = Guid.NewGuid().ToString(), SceneName = scene, Properties = new Dictionary<string, string>(Options.Properties)
            };
        }
    }

    public class RoomsModule : ServerModuleBehaviour, IGamesProvider
    {
        private int nextRoomId = 1;
        public Dictionary<int, RegisteredRoom> Rooms { get; } = new Dictionary<int, RegisteredRoom>();

        public override void Initialize(IServer server)
        {
            base.Initialize(server);
            server.SetHandler(MsfOpCodes.RegisterRoom, HandleRegisterRoom);
            server.SetHandler(MsfOpCodes.GetRoomAccess, message =>
            {
                if (!Rooms.TryGetValue(message.AsInt(), out var room)) message.Respond("Room was not found", ResponseStatus.Failed);
                else message.Respond(room.CreateAccess(message.Peer), ResponseStatus.Success);
            });
        }

        private void HandleRegisterRoom(IIncommingMessage message)
        {
            var room = new RegisteredRoom(nextRoomId++, message.Peer, message.Deserialize(new RoomOptions()));
            Rooms[room.RoomId] = room;
            message.Peer.Disconnected += peer => Rooms.Remove(room.RoomId);
            var task = Server.GetModule<SpawnersModule>()?.GetTask(room.Options.SpawnId);
            if (task != null) { room.SpawnTask = task; task.Finalize(room); }
            message.Respond(room.RoomId, ResponseStatus.Success);
        }

        /// <summary>
        /// The framework's version reports each room's online player count and password flag. Here
        /// OnlinePlayers always stays 0 and IsPasswordProtected always stays false.
        /// </summary>
        public IEnumerable<GameInfoPacket> GetPublicGames(IPeer peer, Dictionary<string, string> filters)
        {
            return Rooms.Values.Where(r => r.Options.IsPublic).Select(r => new GameInfoPacket
            {
                Id = r.RoomId, Type = GameInfoType.Game, Name = r.Options.Name,
                MaxPlayers = r.Options.MaxPlayers, Properties = new Dictionary<string, string>(r.Options.Properties)
            }).ToList();
        }
    }

    public enum SpawnStatus { Starting, Finalized, Killed }

    /// <summary>A game-server process started by the spawner.</summary>
    public class SpawnTask
    {
        public int SpawnId { get; internal set; }
        public string SpawnCode { get; internal set; }
        public int AssignedPort { get; internal set; }
        public int GamePort { get; internal set; }
        public Dictionary<string, string> Options { get; internal set; }
        public Process Process { get; internal set; }
        public SpawnStatus Status { get; private set; }
        /// <summary>The room the spawned game server registered (set when finalized).</summary>
        public RegisteredRoom Room { get; private set; }
        public event Action<SpawnTask> StatusChanged;

        internal void Finalize(RegisteredRoom room) { Room = room; SetStatus(SpawnStatus.Finalized); }

        internal void SetStatus(SpawnStatus status) { Status = status; StatusChanged?.Invoke(this); }

        public void Kill() { try { if (!Process.HasExited) Process.Kill(true); } catch (Exception) { } }
    }

    /// <summary>Starts game servers: SpawnCommand (+ SpawnCommandArgs) with the master address, spawn id/code, free ports and the spawn options as "-key value" arguments.</summary>
    public class SpawnersModule : ServerModuleBehaviour
    {
        /// <summary>The program to start (the host); no spawning while it is unset.</summary>
        public static string SpawnCommand;
        /// <summary>Arguments put before the spawn arguments (e.g. "host.dll gameserver").</summary>
        public static string SpawnCommandArgs = "";
        /// <summary>The address spawned game servers use for the master and announce to clients.</summary>
        public static string MachineIp = "127.0.0.1";

        private readonly BmLogger logger = new BmLogger("Spawners");
        private readonly Dictionary<int, SpawnTask> tasks = new Dictionary<int, SpawnTask>();
        private int nextSpawnId = 1;

        public SpawnTask GetTask(int spawnId) { return tasks.TryGetValue(spawnId, out var task) ? task : null; }

        public SpawnTask Spawn(Dictionary<string, string> options, string region = "")
        {
            if (string.IsNullOrEmpty(SpawnCommand)) { logger.Warn("No spawn command is set, can't spawn a game server"); return null; }
            var names = Msf.Args.Names;
            var ports = FreePorts(2);
            var task = new SpawnTask
            {
                SpawnId = nextSpawnId++, SpawnCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)),
                AssignedPort = ports[0], GamePort = ports[1], Options = new Dictionary<string, string>(options)
            };
            var start = new ProcessStartInfo(SpawnCommand) { UseShellExecute = false };
            foreach (var arg in SpawnCommandArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries)) start.ArgumentList.Add(arg);
            void Add(string name, object value) { start.ArgumentList.Add(name); start.ArgumentList.Add(value?.ToString() ?? ""); }
            Add(names.MasterIp, MachineIp);
            Add(names.MasterPort, Server is MasterServerBehaviour master ? master.Port : Msf.Args.MasterPort);
            Add(names.MachineIp, MachineIp);
            Add(names.SpawnId, task.SpawnId);
            Add(names.SpawnCode, task.SpawnCode);
            Add(names.AssignedPort, task.AssignedPort);
            Add(names.GamePort, task.GamePort);
            foreach (var pair in options) Add(pair.Key.StartsWith("-") ? pair.Key : "-" + pair.Key, pair.Value);
            try { task.Process = Process.Start(start); }
            catch (Exception e) { logger.Error("Failed to start a game server: " + e.Message); return null; }
            tasks[task.SpawnId] = task;
            logger.Info("Spawned game server " + task.SpawnId + " (process " + task.Process.Id + ")");
            return task;
        }

        private static int[] FreePorts(int count)
        {
            var listeners = Enumerable.Range(0, count).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToList();
            listeners.ForEach(l => l.Start());
            var ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
            listeners.ForEach(l => l.Stop());
            return ports;
        }

        void Update()
        {
            foreach (var task in tasks.Values.Where(t => t.Process.HasExited).ToList())
            {
                tasks.Remove(task.SpawnId);
                logger.Info("Game server " + task.SpawnId + " exited");
                task.SetStatus(SpawnStatus.Killed);
            }
        }

        void OnDestroy()
        {
            foreach (var task in tasks.Values) task.Kill();
        }
    }

    /// <summary>A game server's room registered with the master.</summary>
    public class RoomController
    {
        public int RoomId { get; }
        public RoomOptions Options { get; }
        public RoomController(int roomId, RoomOptions options) { RoomId = roomId; Options = options; }
    }

    /// <summary>Game-server side of rooms (Msf.Server.Rooms).</summary>
    public class MsfRoomsServer
    {
        private readonly IClientSocket connection;
        public event Action<RoomController> RoomRegistered;

        public MsfRoomsServer(IClientSocket connection) { this.connection = connection; }

        public void RegisterRoom(RoomOptions options, Action<RoomController, string> callback = null)
        {
            connection.SendMessage(MsfOpCodes.RegisterRoom, options, (status, response) =>
            {
                if (status != ResponseStatus.Success) { callback?.Invoke(null, response.AsString("Unknown error")); return; }
                var controller = new RoomController(response.AsInt(), options);
                RoomRegistered?.Invoke(controller);
                callback?.Invoke(controller, null);
            });
        }
    }

    /// <summary>Client side of rooms (Msf.Client.Rooms).</summary>
    public class MsfRoomsClient
    {
        private readonly IClientSocket connection;
        public MsfRoomsClient(IClientSocket connection) { this.connection = connection; }

        public void GetAccess(int roomId, Action<RoomAccessPacket, string> callback)
        {
            connection.SendMessage(MsfOpCodes.GetRoomAccess, roomId, (status, response) =>
            {
                if (status != ResponseStatus.Success) callback(null, response.AsString("Unknown error"));
                else callback(response.Deserialize(new RoomAccessPacket()), null);
            });
        }
    }

    /// <summary>Client side of the game listing (Msf.Client.Matchmaker); the master's matchmaker answers.</summary>
    public class MsfMatchmakerClient
    {
        private readonly IClientSocket connection;
        public MsfMatchmakerClient(IClientSocket connection) { this.connection = connection; }

        public void FindGames(Action<List<GameInfoPacket>> callback) { FindGames(new Dictionary<string, string>(), callback); }

        public void FindGames(Dictionary<string, string> filters, Action<List<GameInfoPacket>> callback)
        {
            connection.SendMessage(MsfOpCodes.FindGames, filters.ToBytes(), (status, response) =>
            {
                if (status != ResponseStatus.Success) { Logs.Error("Failed to get games: " + response.AsString("")); callback(new List<GameInfoPacket>()); return; }
                callback(response.DeserializeList(() => new GameInfoPacket()).ToList());
            });
        }
    }

    /// <summary>The UNET game server's room: told when a player's connection closes.</summary>
    public class UnetGameRoom : MonoBehaviour
    {
        public RoomController Controller;

        public void ClientDisconnected(NetworkConnection connection)
        {
            Logs.Info("Player connection " + connection.connectionId + " left the room " + (Controller != null ? Controller.RoomId.ToString() : "(not registered)"));
        }
    }

    /// <summary>The scene's room connector, if any (the project acts on room access itself).</summary>
    public class RoomConnector : MonoBehaviour
    {
        public static RoomConnector Instance { get; private set; }
        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
