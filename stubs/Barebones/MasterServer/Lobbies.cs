// Stand-in for the master-server framework's lobbies: lobbies module, base lobby, factories, lobby packets, and the client's joined lobby.
using System;
using System.Collections.Generic;
using System.Linq;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public enum LobbyState { FailedToStart, Preparations, StartingGameServer, GameInProgress, GameOver }

    public class LobbyConfig
    {
        public bool EnableTeamSwitching = true;
        public bool PlayAgainEnabled = true;
        public bool AllowJoiningWhenGameIsLive = true;
        public bool StartGameWhenAllReady;
        public bool EnableManualStart = true;
        public bool AllowPlayersChangeLobbyProperties = true;
        public bool EnableReadySystem = true;
    }

    public class LobbyTeam
    {
        public string Name;
        public int MinPlayers = 1;
        public int MaxPlayers = 5;
        public LobbyTeam(string name) { Name = name; }
    }

    public class LobbyTeamData
    {
        public string Name;
    }

    public class LobbyPropertyData
    {
        public string Label;
        public string PropertyKey;
        public List<string> Options;
    }

    public class LobbyMemberData : SerializablePacket
    {
        public string Username;
        public bool IsReady;
        public string Team;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Username); writer.Write(IsReady); writer.Write(Team); writer.Write(Properties);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Username = reader.ReadString(); IsReady = reader.ReadBoolean(); Team = reader.ReadString();
            Properties = reader.ReadDictionary() ?? new Dictionary<string, string>();
        }
    }

    public class LobbyChatPacket : SerializablePacket
    {
        public string Sender;
        public string Message;
        public bool IsError;

        public override void ToBinaryWriter(EndianBinaryWriter writer) { writer.Write(Sender); writer.Write(Message); writer.Write(IsError); }
        public override void FromBinaryReader(EndianBinaryReader reader) { Sender = reader.ReadString(); Message = reader.ReadString(); IsError = reader.ReadBoolean(); }
    }

    /// <summary>A lobby as its member sees it when joining.</summary>
    public class LobbyDataPacket : SerializablePacket
    {
        public int LobbyId;
        public string LobbyName;
        public string LobbyType;
        public string GameMaster;
        public string CurrentUserUsername;
        public bool EnableReadySystem;
        public LobbyState State;
        public string StatusText;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public Dictionary<string, LobbyMemberData> Members = new Dictionary<string, LobbyMemberData>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(LobbyId); writer.Write(LobbyName); writer.Write(LobbyType); writer.Write(GameMaster);
            writer.Write(CurrentUserUsername); writer.Write(EnableReadySystem); writer.Write((int)State); writer.Write(StatusText);
            writer.Write(Properties);
            writer.Write(Members.Count);
            foreach (var member in Members.Values) member.ToBinaryWriter(writer);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            LobbyId = reader.ReadInt32(); LobbyName = reader.ReadString(); LobbyType = reader.ReadString(); GameMaster = reader.ReadString();
            CurrentUserUsername = reader.ReadString(); EnableReadySystem = reader.ReadBoolean(); State = (LobbyState)reader.ReadInt32();
            StatusText = reader.ReadString(); Properties = reader.ReadDictionary() ?? new Dictionary<string, string>();
            for (int n = reader.ReadInt32(); n > 0; n--)
            {
                var member = new LobbyMemberData();
                member.FromBinaryReader(reader);
                Members[member.Username] = member;
            }
        }
    }

    public enum LobbyChangeKind : byte { MemberJoined, MemberLeft, MemberReady, MemberProperty, LobbyProperty, Master, State, StatusText, Chat }

    /// <summary>One change of a lobby, broadcast to its members.</summary>
    public class LobbyChangePacket : SerializablePacket
    {
        public int LobbyId;
        public LobbyChangeKind Kind;
        public string Who, Key, Value;
        public Dictionary<string, string> Properties;

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(LobbyId); writer.Write((byte)Kind); writer.Write(Who); writer.Write(Key); writer.Write(Value); writer.Write(Properties);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            LobbyId = reader.ReadInt32(); Kind = (LobbyChangeKind)reader.ReadByte(); Who = reader.ReadString();
            Key = reader.ReadString(); Value = reader.ReadString(); Properties = reader.ReadDictionary();
        }
    }

    public interface ILobby
    {
        int Id { get; }
        string Name { get; }
        string Type { get; set; }
        event Action<ILobby> Destroyed;
        GameInfoPacket GetPublicGameInfo();
        bool AddPlayer(IUserExtension user, out string error);
        void RemovePlayer(IUserExtension user);
        LobbyDataPacket GenerateLobbyData(IUserExtension user);
        /// <summary>Requests of a member: properties, ready, start, room access, chat.</summary>
        void HandleMemberRequest(IIncommingMessage message, IUserExtension user);
    }

    public interface ILobbyFactory
    {
        string Id { get; }
        ILobby CreateLobby(Dictionary<string, string> properties, IPeer creator);
    }

    public class LobbyFactoryAnonymous : ILobbyFactory
    {
        public delegate ILobby LobbyCreationFactory(LobbiesModule module, Dictionary<string, string> properties, IPeer creator);

        private readonly LobbiesModule module;
        private readonly LobbyCreationFactory factory;
        public string Id { get; }

        public LobbyFactoryAnonymous(string id, LobbiesModule module, LobbyCreationFactory factory) { Id = id; this.module = module; this.factory = factory; }
        public ILobby CreateLobby(Dictionary<string, string> properties, IPeer creator) { return factory(module, properties, creator); }
    }

    /// <summary>Server-side lobby: teams, members, properties, ready states, and the game started through the spawner.</summary>
    public class BaseLobby : ILobby
    {
        protected class Member : LobbyMemberData { public IUserExtension User; }

        protected readonly LobbiesModule Module;
        protected readonly LobbyConfig Config;
        protected readonly List<LobbyTeam> Teams;
        protected readonly Dictionary<string, Member> Members = new Dictionary<string, Member>();
        protected readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
        private LobbyState state = LobbyState.Preparations;
        private string statusText = "";
        private Member gameMaster;

        public int Id { get; }
        public string Name { get; set; }
        public string Type { get; set; }
        public SpawnTask GameSpawnTask { get; protected set; }
        public RegisteredRoom GameRoom { get; protected set; }
        public event Action<ILobby> Destroyed;

        public BaseLobby(int lobbyId, IEnumerable<LobbyTeam> teams, LobbiesModule module, LobbyConfig config)
        {
            Id = lobbyId; Teams = teams.ToList(); Module = module; Config = config;
        }

        public LobbyState State
        {
            get { return state; }
            protected set { state = value; Notify(LobbyChangeKind.State, null, null, ((int)value).ToString()); }
        }

        public string StatusText
        {
            get { return statusText; }
            protected set { statusText = value; Notify(LobbyChangeKind.StatusText, null, null, value); }
        }

        public void SetLobbyProperties(Dictionary<string, string> properties)
        {
            foreach (var pair in properties) SetLobbyProperty(pair.Key, pair.Value);
        }

        public void SetLobbyProperty(string key, string value)
        {
            Properties[key] = value;
            Notify(LobbyChangeKind.LobbyProperty, null, key, value);
        }

        /// <summary>A property members may choose among options; it starts with the default value.</summary>
        public void AddControl(LobbyPropertyData control, string defaultValue)
        {
            if (!Properties.ContainsKey(control.PropertyKey)) SetLobbyProperty(control.PropertyKey, defaultValue);
        }

        public void Broadcast(IMessage message)
        {
            foreach (var member in Members.Values) member.User.Peer.SendMessage(message, DeliveryMethod.ReliableSequenced);
        }

        /// <summary>
        /// Every change goes out as one LobbyChanged message tagged with its kind, which
        /// JoinedLobby.HandleChange sorts out. The framework's lobby sends each kind of change
        /// under its own operation code.
        /// </summary>
        protected void Notify(LobbyChangeKind kind, string who, string key, string value, Dictionary<string, string> properties = null)
        {
            Broadcast(MessageHelper.Create(MsfOpCodes.LobbyChanged, new LobbyChangePacket
            {
                LobbyId = Id, Kind = kind, Who = who, Key = key, Value = value, Properties = properties
            }));
        }

        public GameInfoPacket GetPublicGameInfo()
        {
            return new GameInfoPacket
            {
                Id = Id, Name = Name, Type = GameInfoType.Lobby, MaxPlayers = Teams.Sum(t => t.MaxPlayers),
                OnlinePlayers = Members.Count, Properties = new Dictionary<string, string>(Properties)
            };
        }

        public virtual bool AddPlayer(IUserExtension user, out string error)
        {
            error = null;
            if (Members.ContainsKey(user.Username)) return true;
            if (State != LobbyState.Preparations && !(Config.AllowJoiningWhenGameIsLive && State == LobbyState.GameInProgress))
            { error = "You can't join this lobby now"; return false; }
            var team = Teams.FirstOrDefault(t => Members.Values.Count(m => m.Team == t.Name) < t.MaxPlayers);
            if (team == null) { error = "Lobby is full"; return false; }
            var member = new Member { User = user, Username = user.Username, Team = team.Name };
            Notify(LobbyChangeKind.MemberJoined, member.Username, member.Team, "0", member.Properties);
            Members[member.Username] = member;
            if (gameMaster == null) gameMaster = member;
            return true;
        }

        public virtual void RemovePlayer(IUserExtension user)
        {
            if (!Members.TryGetValue(user.Username, out var member) || member.User != user) return;
            Members.Remove(user.Username);
            Notify(LobbyChangeKind.MemberLeft, member.Username, null, null);
            if (Members.Count == 0) { Destroyed?.Invoke(this); return; }
            if (gameMaster == member)
            {
                gameMaster = Members.Values.First();
                Notify(LobbyChangeKind.Master, null, null, gameMaster.Username);
            }
        }

        public LobbyDataPacket GenerateLobbyData(IUserExtension user)
        {
            var data = new LobbyDataPacket
            {
                LobbyId = Id, LobbyName = Name, LobbyType = Type, GameMaster = gameMaster?.Username, CurrentUserUsername = user.Username,
                EnableReadySystem = Config.EnableReadySystem, State = State, StatusText = StatusText,
                Properties = new Dictionary<string, string>(Properties)
            };
            foreach (var m in Members.Values)
                data.Members[m.Username] = new LobbyMemberData { Username = m.Username, IsReady = m.IsReady, Team = m.Team, Properties = new Dictionary<string, string>(m.Properties) };
            return data;
        }

        public virtual void HandleMemberRequest(IIncommingMessage message, IUserExtension user)
        {
            var member = Members[user.Username];
            switch (message.OpCode)
            {
                case MsfOpCodes.SetMyProperties:
                    foreach (var pair in new Dictionary<string, string>().FromBytes(message.AsBytes()))
                    {
                        member.Properties[pair.Key] = pair.Value;
                        Notify(LobbyChangeKind.MemberProperty, member.Username, pair.Key, pair.Value);
                    }
                    message.Respond(ResponseStatus.Success);
                    break;
                case MsfOpCodes.SetLobbyReady:
                    member.IsReady = message.AsInt() != 0;
                    Notify(LobbyChangeKind.MemberReady, member.Username, null, member.IsReady ? "1" : "0");
                    message.Respond(ResponseStatus.Success);
                    if (Config.StartGameWhenAllReady && Members.Values.All(m => m.IsReady)
                        && Teams.All(t => Members.Values.Count(m => m.Team == t.Name) >= t.MinPlayers))
                        StartGame();
                    break;
                case MsfOpCodes.StartLobbyGame:
                    if (!Config.EnableManualStart) message.Respond("Manual start is disabled", ResponseStatus.Failed);
                    else if (member != gameMaster) message.Respond("Only the game master can start the game", ResponseStatus.Unauthorized);
                    else if (!StartGame()) message.Respond("Failed to start the game", ResponseStatus.Failed);
                    else message.Respond(ResponseStatus.Success);
                    break;
                case MsfOpCodes.GetLobbyRoomAccess:
                    if (GameRoom == null || State != LobbyState.GameInProgress) message.Respond("Game is not running", ResponseStatus.Failed);
                    else message.Respond(GameRoom.CreateAccess(user.Peer), ResponseStatus.Success);
                    break;
                case MsfOpCodes.LobbySendChat:
                    Notify(LobbyChangeKind.Chat, member.Username, null, message.AsString());
                    message.Respond(ResponseStatus.Success);
                    break;
            }
        }

        /// <summary>Spawns a game server with the lobby's properties; the game runs once its room registers.</summary>
        public virtual bool StartGame()
        {
            if (State != LobbyState.Preparations) return false;
            var options = new Dictionary<string, string>(Properties) { [MsfDictKeys.LobbyId] = Id.ToString() };
            var task = Module.Server.GetModule<SpawnersModule>()?.Spawn(options, "");
            if (task == null) { StatusText = "Servers are busy"; return false; }
            GameSpawnTask = task;
            State = LobbyState.StartingGameServer;
            StatusText = "Starting game server";
            task.StatusChanged += OnSpawnStatusChanged;
            return true;
        }

        protected virtual void OnSpawnStatusChanged(SpawnTask task)
        {
            if (task != GameSpawnTask) return;
            if (task.Status == SpawnStatus.Finalized)
            {
                GameRoom = task.Room;
                State = LobbyState.GameInProgress;
                StatusText = "Game in progress";
            }
            else if (task.Status == SpawnStatus.Killed)
            {
                bool wasRunning = GameRoom != null;
                GameSpawnTask = null;
                GameRoom = null;
                State = wasRunning && !Config.PlayAgainEnabled ? LobbyState.GameOver : LobbyState.Preparations;
                StatusText = wasRunning ? "Game over" : "Failed to start the game server";
            }
        }
    }

    public class LobbiesModule : ServerModuleBehaviour, IGamesProvider
    {
        private readonly Dictionary<string, ILobbyFactory> factories = new Dictionary<string, ILobbyFactory>();
        private readonly Dictionary<IPeer, ILobby> lobbyOfPeer = new Dictionary<IPeer, ILobby>();
        private int nextLobbyId = 1;

        public Dictionary<int, ILobby> Lobbies { get; } = new Dictionary<int, ILobby>();

        public override void Initialize(IServer server)
        {
            base.Initialize(server);
            server.SetHandler(MsfOpCodes.CreateLobby, HandleCreateLobby);
            server.SetHandler(MsfOpCodes.JoinLobby, HandleJoinLobby);
            server.SetHandler(MsfOpCodes.LeaveLobby, m => { Leave(m.Peer); m.Respond(ResponseStatus.Success); });
            // No request here lets a member change lobby properties or switch team, so
            // AllowPlayersChangeLobbyProperties and EnableTeamSwitching are never read. The
            // framework's lobbies module serves both requests under those flags.
            foreach (var code in new[] { MsfOpCodes.SetMyProperties, MsfOpCodes.SetLobbyReady, MsfOpCodes.StartLobbyGame, MsfOpCodes.GetLobbyRoomAccess, MsfOpCodes.LobbySendChat })
                server.SetHandler(code, HandleMemberRequest);
        }

        public int GenerateLobbyId() { return nextLobbyId++; }
        public void AddFactory(ILobbyFactory factory) { factories[factory.Id] = factory; }
        public ILobby GetLobby(int lobbyId) { return Lobbies.TryGetValue(lobbyId, out var lobby) ? lobby : null; }

        public void AddLobby(ILobby lobby)
        {
            Lobbies[lobby.Id] = lobby;
            lobby.Destroyed += l => Lobbies.Remove(l.Id);
        }

        public IEnumerable<GameInfoPacket> GetPublicGames(IPeer peer, Dictionary<string, string> filters)
        {
            return Lobbies.Values.Select(l => l.GetPublicGameInfo()).ToList();
        }

        private void HandleCreateLobby(IIncommingMessage message)
        {
            var properties = new Dictionary<string, string>().FromBytes(message.AsBytes());
            properties.Remove(MsfDictKeys.LobbyFactoryId, out var factoryId);
            if (factoryId == null || !factories.TryGetValue(factoryId, out var factory))
            { message.Respond("Invalid lobby factory: " + factoryId, ResponseStatus.Failed); return; }
            var lobby = factory.CreateLobby(properties, message.Peer);
            if (lobby == null) { message.Respond("Failed to create a lobby", ResponseStatus.Failed); return; }
            lobby.Type = factoryId;
            AddLobby(lobby);
            message.Respond(lobby.Id, ResponseStatus.Success);
        }

        private void HandleJoinLobby(IIncommingMessage message)
        {
            var user = message.Peer.GetExtension<IUserExtension>();
            if (user == null) { message.Respond("You are not logged in", ResponseStatus.Unauthorized); return; }
            var lobby = GetLobby(message.AsInt());
            if (lobby == null) { message.Respond("Lobby was not found", ResponseStatus.Failed); return; }
            if (lobbyOfPeer.TryGetValue(message.Peer, out var current) && current != lobby) Leave(message.Peer);
            if (!lobby.AddPlayer(user, out var error)) { message.Respond(error, ResponseStatus.Failed); return; }
            if (!lobbyOfPeer.ContainsKey(message.Peer)) message.Peer.Disconnected += Leave;
            lobbyOfPeer[message.Peer] = lobby;
            message.Respond(lobby.GenerateLobbyData(user), ResponseStatus.Success);
        }

        private void Leave(IPeer peer)
        {
            if (!lobbyOfPeer.Remove(peer, out var lobby)) return;
            peer.Disconnected -= Leave;
            lobby.RemovePlayer(peer.GetExtension<IUserExtension>());
        }

        private void HandleMemberRequest(IIncommingMessage message)
        {
            if (!lobbyOfPeer.TryGetValue(message.Peer, out var lobby)) { message.Respond("You are not in a lobby", ResponseStatus.Failed); return; }
            lobby.HandleMemberRequest(message, message.Peer.GetExtension<IUserExtension>());
        }
    }

    public interface ILobbyListener
    {
        void Initialize(JoinedLobby lobby);
        void OnMemberPropertyChanged(LobbyMemberData member, string property, string value);
        void OnMemberJoined(LobbyMemberData member);
        void OnMemberLeft(LobbyMemberData member);
        void OnLobbyLeft();
        void OnChatMessageReceived(LobbyChatPacket packet);
        void OnLobbyPropertyChanged(string property, string value);
        void OnMasterChanged(string masterUsername);
        void OnMemberReadyStatusChanged(LobbyMemberData member, bool isReady);
        void OnMemberTeamChanged(LobbyMemberData member, LobbyTeamData team);
        void OnLobbyStatusTextChanged(string statusText);
        void OnLobbyStateChange(LobbyState state);
    }

    /// <summary>The lobby this client joined; keeps its data current from the master's change messages.</summary>
    public class JoinedLobby
    {
        private readonly IClientSocket connection;

        public LobbyDataPacket Data { get; }
        public int Id => Data.LobbyId;
        public string LobbyName => Data.LobbyName;
        public Dictionary<string, string> Properties => Data.Properties;
        public Dictionary<string, LobbyMemberData> Members => Data.Members;
        public LobbyState State => Data.State;
        public bool HasLeft { get; private set; }
        public ILobbyListener Listener { get; private set; }

        public JoinedLobby(LobbyDataPacket data, IClientSocket connection) { Data = data; this.connection = connection; }

        public void SetListener(ILobbyListener listener)
        {
            Listener = listener;
            listener?.Initialize(this);
        }

        public void Leave() { Leave(null); }

        public void Leave(Action callback)
        {
            HasLeft = true;
            connection.SendMessage(MsfOpCodes.LeaveLobby, Id, (status, response) =>
            {
                Listener?.OnLobbyLeft();
                callback?.Invoke();
            });
        }

        public void SetReadyStatus(bool isReady, Action<bool, string> callback = null)
        {
            connection.SendMessage(MsfOpCodes.SetLobbyReady, isReady ? 1 : 0, Respond(callback));
        }

        public void StartGame(Action<bool, string> callback) { connection.SendMessage(MsfOpCodes.StartLobbyGame, Respond(callback)); }

        public void SendChatMessage(string message) { connection.SendMessage(MsfOpCodes.LobbySendChat, message); }

        public void GetLobbyRoomAccess(Action<RoomAccessPacket, string> callback)
        {
            connection.SendMessage(MsfOpCodes.GetLobbyRoomAccess, (status, response) =>
            {
                if (status != ResponseStatus.Success) callback(null, response.AsString("Unknown error"));
                else callback(response.Deserialize(new RoomAccessPacket()), null);
            });
        }

        internal static ResponseCallback Respond(Action<bool, string> callback)
        {
            return (status, response) => callback?.Invoke(status == ResponseStatus.Success, status == ResponseStatus.Success ? null : response.AsString("Unknown error"));
        }

        internal void HandleChange(LobbyChangePacket change)
        {
            if (HasLeft || change.LobbyId != Id) return;
            Members.TryGetValue(change.Who ?? "", out var member);
            // There is no team-change kind, so OnMemberTeamChanged is never called in this stub.
            // The framework calls it when a member switches team.
            switch (change.Kind)
            {
                case LobbyChangeKind.MemberJoined:
                    member = new LobbyMemberData { Username = change.Who, Team = change.Key, Properties = change.Properties ?? new Dictionary<string, string>() };
                    Members[member.Username] = member;
                    Listener?.OnMemberJoined(member);
                    break;
                case LobbyChangeKind.MemberLeft:
                    if (member == null) break;
                    Members.Remove(member.Username);
                    Listener?.OnMemberLeft(member);
                    break;
                case LobbyChangeKind.MemberReady:
                    if (member == null) break;
                    member.IsReady = change.Value == "1";
                    Listener?.OnMemberReadyStatusChanged(member, member.IsReady);
                    break;
                case LobbyChangeKind.MemberProperty:
                    if (member == null) break;
                    member.Properties[change.Key] = change.Value;
                    Listener?.OnMemberPropertyChanged(member, change.Key, change.Value);
                    break;
                case LobbyChangeKind.LobbyProperty:
                    Properties[change.Key] = change.Value;
                    Listener?.OnLobbyPropertyChanged(change.Key, change.Value);
                    break;
                case LobbyChangeKind.Master:
                    Data.GameMaster = change.Value;
                    Listener?.OnMasterChanged(change.Value);
                    break;
                case LobbyChangeKind.State:
                    Data.State = (LobbyState)int.Parse(change.Value);
                    Listener?.OnLobbyStateChange(Data.State);
                    break;
                case LobbyChangeKind.StatusText:
                    Data.StatusText = change.Value;
                    Listener?.OnLobbyStatusTextChanged(change.Value);
                    break;
                case LobbyChangeKind.Chat:
                    Listener?.OnChatMessageReceived(new LobbyChatPacket { Sender = change.Who, Message = change.Value });
                    break;
            }
        }
    }

    /// <summary>Client side of lobbies over Msf.Connection.</summary>
    public class MsfLobbiesClient
    {
        private readonly IClientSocket connection;
        public JoinedLobby LastJoinedLobby { get; private set; }

        public MsfLobbiesClient(IClientSocket connection)
        {
            this.connection = connection;
            connection.SetHandler(MsfOpCodes.LobbyChanged, m => LastJoinedLobby?.HandleChange(m.Deserialize(new LobbyChangePacket())));
        }

        public void CreateLobby(string factory, Dictionary<string, string> properties, Action<int?, string> callback)
        {
            var data = new Dictionary<string, string>(properties) { [MsfDictKeys.LobbyFactoryId] = factory };
            connection.SendMessage(MsfOpCodes.CreateLobby, data.ToBytes(), (status, response) =>
            {
                if (status != ResponseStatus.Success) callback(null, response.AsString("Unknown error"));
                else callback(response.AsInt(), null);
            });
        }

        public void CreateAndJoin(string factory, Dictionary<string, string> properties, Action<JoinedLobby, string> callback)
        {
            CreateLobby(factory, properties, (id, error) =>
            {
                if (id == null) callback(null, error);
                else JoinLobby(id.Value, callback);
            });
        }

        public void JoinLobby(int lobbyId, Action<JoinedLobby, string> callback)
        {
            connection.SendMessage(MsfOpCodes.JoinLobby, lobbyId, (status, response) =>
            {
                if (status != ResponseStatus.Success) { callback(null, response.AsString("Unknown error")); return; }
                LastJoinedLobby = new JoinedLobby(response.Deserialize(new LobbyDataPacket()), connection);
                callback(LastJoinedLobby, null);
            });
        }

        public void SetMyProperties(Dictionary<string, string> properties, Action<bool, string> callback)
        {
            connection.SendMessage(MsfOpCodes.SetMyProperties, properties.ToBytes(), JoinedLobby.Respond(callback));
        }
    }
}
