// Stand-in for the master-server framework's server side: module system, master server behaviour, auth module, accounts, user and security extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Barebones.Logging;
using Barebones.Networking;
using UnityEngine;

namespace Barebones.MasterServer
{
    /// <summary>A module of the master server: found in the scene, initialised after its dependencies.</summary>
    public class ServerModuleBehaviour : MonoBehaviour
    {
        internal readonly List<Type> Dependencies = new List<Type>();
        internal readonly List<Type> OptionalDependencies = new List<Type>();

        public IServer Server { get; private set; }

        public void AddDependency<T>() { Dependencies.Add(typeof(T)); }
        public void AddOptionalDependency<T>() { OptionalDependencies.Add(typeof(T)); }

        public virtual void Initialize(IServer server) { Server = server; }
    }

    /// <summary>The master server: listens on TCP, routes messages to the handlers modules register.</summary>
    public class MasterServerBehaviour : MonoBehaviour, IServer
    {
        public static bool IsMasterRunning { get; private set; }

        private readonly BmLogger logger = new BmLogger("Master");
        private readonly ServerSocketTcp socket = new ServerSocketTcp();
        private readonly Dictionary<int, IPeer> peers = new Dictionary<int, IPeer>();
        private readonly List<ServerModuleBehaviour> modules = new List<ServerModuleBehaviour>();
        private RSA rsa;

        public int Port => socket.Port;

        public void StartServer(int port)
        {
            if (socket.IsListening) return;
            rsa = RSA.Create(2048);
            socket.PeerConnected += peer => { peers[peer.Id] = peer; peer.AddExtension(new PeerSecurityExtension()); };
            socket.PeerDisconnected += peer => peers.Remove(peer.Id);
            SetHandler(MsfOpCodes.AesKeyRequest, m => m.Respond(rsa.ExportSubjectPublicKeyInfo(), ResponseStatus.Success));
            SetHandler(MsfOpCodes.AesKeyExchange, m =>
            {
                m.Peer.GetExtension<PeerSecurityExtension>().AesKey = Encoding.UTF8.GetString(rsa.Decrypt(m.AsBytes(), RSAEncryptionPadding.OaepSHA256));
                m.Respond(ResponseStatus.Success);
            });
            InitializeModules();
            socket.Listen(port);
            IsMasterRunning = true;
            logger.Info("Master server listening on port " + socket.Port);
        }

        /// <summary>Initialises every module of the scene, each after the modules it depends on.</summary>
        private void InitializeModules()
        {
            var found = FindObjectsOfType<ServerModuleBehaviour>().ToList();
            bool progress = true;
            while (progress)
            {
                progress = false;
                foreach (var module in found.ToArray())
                {
                    bool Pending(Type t) => found.Any(m => m != module && t.IsInstanceOfType(m));
                    if (module.Dependencies.Any(Pending) || module.OptionalDependencies.Any(Pending)) continue;
                    var missing = module.Dependencies.FirstOrDefault(t => !modules.Any(t.IsInstanceOfType));
                    found.Remove(module);
                    progress = true;
                    if (missing != null) { logger.Error(module.GetType().Name + " not initialised: missing " + missing.Name); continue; }
                    modules.Add(module);
                    module.Initialize(this);
                }
            }
            foreach (var module in found) logger.Error(module.GetType().Name + " not initialised: circular dependency");
        }

        public T GetModule<T>() where T : class { return modules.OfType<T>().FirstOrDefault(); }
        public IPeer GetPeer(int peerId) { return peers.TryGetValue(peerId, out var peer) ? peer : null; }
        public void SetHandler(short opCode, IncommingMessageHandler handler) { socket.SetHandler(opCode, handler); }
        public void SetHandler(IPacketHandler handler) { socket.SetHandler(handler); }

        protected virtual void OnDestroy()
        {
            if (!socket.IsListening) return;
            socket.Stop();
            IsMasterRunning = false;
        }
    }

    public class PeerSecurityExtension
    {
        /// <summary>The AES key this peer set up with the master (null until it did).</summary>
        public string AesKey;
    }

    public interface IAccountData
    {
        string Username { get; set; }
        bool IsGuest { get; set; }
        bool IsAdmin { get; set; }
        Dictionary<string, string> Properties { get; set; }
    }

    public class AccountData : IAccountData
    {
        public string Username { get; set; }
        public bool IsGuest { get; set; }
        public bool IsAdmin { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public interface IAuthDatabase
    {
        IAccountData CreateAccountObject();
    }

    /// <summary>Plain auth database: accounts live only in memory (ratings are kept by the project's databases).</summary>
    public class AuthDbInMemory : IAuthDatabase
    {
        public IAccountData CreateAccountObject() { return new AccountData(); }
    }

    public class AccountInfoPacket : SerializablePacket
    {
        public string Username;
        public bool IsGuest;
        public bool IsAdmin;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Username); writer.Write(IsGuest); writer.Write(IsAdmin); writer.Write(Properties);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Username = reader.ReadString(); IsGuest = reader.ReadBoolean(); IsAdmin = reader.ReadBoolean();
            Properties = reader.ReadDictionary() ?? new Dictionary<string, string>();
        }
    }

    public interface IUserExtension
    {
        string Username { get; }
        IPeer Peer { get; }
        IAccountData AccountData { get; }
        FriendStatus Status { get; set; }
        void Load(IAccountData accountData);
        AccountInfoPacket CreateInfoPacket();
    }

    public class UserExtension : IUserExtension
    {
        public string Username => AccountData?.Username;
        public IPeer Peer { get; }
        public IAccountData AccountData { get; private set; }
        public FriendStatus Status { get; set; }

        public UserExtension(IPeer peer) { Peer = peer; }
        public void Load(IAccountData accountData) { AccountData = accountData; }

        public AccountInfoPacket CreateInfoPacket()
        {
            return new AccountInfoPacket
            {
                Username = AccountData.Username, IsGuest = AccountData.IsGuest, IsAdmin = AccountData.IsAdmin,
                Properties = AccountData.Properties ?? new Dictionary<string, string>()
            };
        }
    }

    /// <summary>Logs users in from an AES-encrypted credentials dictionary; keeps the logged-in users by lower-case name.</summary>
    public class AuthModule : ServerModuleBehaviour
    {
        public bool EnableGuestLogin = true;
        public string GuestPrefix = "Guest-";

        public Dictionary<string, IUserExtension> LoggedInUsers { get; } = new Dictionary<string, IUserExtension>();
        public event Action<IUserExtension> LoggedIn;
        public event Action<IUserExtension> LoggedOut;

        public override void Initialize(IServer server)
        {
            base.Initialize(server);
            server.SetHandler(MsfOpCodes.LogIn, HandleLogIn);
        }

        /// <summary>
        /// In this stub, every login request is answered NotHandled. The framework's AuthModule
        /// instead decrypts the credentials with the peer's AES key and logs the user in, either
        /// from the account or as a guest. For a login to succeed here, a subclass must override
        /// this handler.
        /// </summary>
        protected virtual void HandleLogIn(IIncommingMessage message) { message.Respond("Not implemented", ResponseStatus.NotHandled); }

        public virtual IUserExtension CreateUserExtension(IPeer peer) { return new UserExtension(peer); }

        public string GenerateGuestUsername()
        {
            string name;
            do name = GuestPrefix + UnityEngine.Random.Range(0, 100000); while (IsUserLoggedIn(name));
            return name;
        }

        protected virtual void FinalizeLogin(IUserExtension extension)
        {
            LoggedInUsers[extension.Username.ToLower()] = extension;
            extension.Peer.Disconnected += peer =>
            {
                var key = extension.Username.ToLower();
                if (LoggedInUsers.TryGetValue(key, out var current) && current == extension) LoggedInUsers.Remove(key);
                LoggedOut?.Invoke(extension);
            };
            LoggedIn?.Invoke(extension);
        }

        public bool IsUserLoggedIn(string username) { return username != null && LoggedInUsers.ContainsKey(username.ToLower()); }

        public IUserExtension GetLoggedInUser(string username)
        {
            return username != null && LoggedInUsers.TryGetValue(username.ToLower(), out var user) ? user : null;
        }
    }

    /// <summary>Client side of auth over Msf.Connection.</summary>
    public class MsfAuthClient
    {
        private readonly IClientSocket connection;
        private readonly MsfSecurity security;

        public bool IsLoggedIn { get; private set; }
        public AccountInfoPacket AccountInfo { get; private set; }
        public event Action LoggedIn;
        public event Action LoggedOut;

        public MsfAuthClient(IClientSocket connection)
        {
            this.connection = connection;
            security = new MsfSecurity(connection);
            connection.Disconnected += () => { IsLoggedIn = false; AccountInfo = null; };
        }

        /// <summary>Logs in with the player's name: sends {"username": name} encrypted with this connection's AES key.</summary>
        public void LogIn(string username, Action<AccountInfoPacket, string> callback)
        {
            LogIn(new Dictionary<string, string> { { "username", username } }, callback);
        }

        public void LogInAsGuest(Action<AccountInfoPacket, string> callback)
        {
            LogIn(new Dictionary<string, string> { { "guest", "" } }, callback);
        }

        public void LogIn(Dictionary<string, string> credentials, Action<AccountInfoPacket, string> callback)
        {
            if (!connection.IsConnected) { callback(null, "Not connected to server"); return; }
            if (IsLoggedIn) { callback(null, "Already logged in"); return; }
            security.GetAesKey(key =>
            {
                if (key == null) { callback(null, "Failed to set up a secure connection"); return; }
                var data = security.EncryptAES(credentials.ToBytes(), key);
                connection.SendMessage(MsfOpCodes.LogIn, data, (status, response) =>
                {
                    if (status != ResponseStatus.Success) { callback(null, response.AsString("Unknown error")); return; }
                    AccountInfo = response.Deserialize(new AccountInfoPacket());
                    IsLoggedIn = true;
                    callback(AccountInfo, null);
                    Barebones.Utils.Listeners.Raise(LoggedIn);
                });
            });
        }

        public void LogOut()
        {
            if (!IsLoggedIn) return;
            IsLoggedIn = false;
            AccountInfo = null;
            Barebones.Utils.Listeners.Raise(LoggedOut);
        }
    }
}
