// Stand-in for Unity's UNET networking layer: the NetworkManager. A host is server and client in one process (commands and
// RPCs are plain calls there). A remote client has one loopback TCP connection to the host's networkPort: the server sends
// it its scene, a copy of every player (its own is its local player), the RPCs it calls and its changed sync values, and
// the client sends its commands (see Replication).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public bool dontDestroyOnLoad = true;
        public bool autoCreatePlayer = true;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public GameObject playerPrefab;
        public static string networkSceneName = "";

        NetworkConnection clientConnection;
        static int nextConnectionId = 1, nextNetId = 1;
        static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();

        // As in UNET, a port that cannot be listened on is logged and StartHost returns null.
        public NetworkClient StartHost()
        {
            if (!StartServer()) return null;
            var conn = NetworkServer.localConnection = new NetworkConnection(0);
            NetworkServer.connections.Add(conn);
            OnServerConnect(conn);
            OnClientConnect(conn);
            return new NetworkClient();
        }

        bool StartServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, networkPort);
            try { listener.Start(); }
            catch (SocketException e) { Debug.LogError("StartServer listen failed on port " + networkPort + ": " + e.Message); return false; }
            NetworkServer.listener = listener;
            HookFrames();
            Run(() => { while (true) { var socket = listener.AcceptTcpClient(); Post(() => ServerAccepted(listener, socket)); } });
            return true;
        }

        public void StartClient()
        {
            var conn = clientConnection = new NetworkConnection(nextConnectionId++) { socket = new TcpClient() };
            string address = networkAddress;
            int port = networkPort;
            HookFrames();
            Run(() =>
            {
                try { conn.socket.Connect(address, port); }
                catch (Exception) { Post(() => ClientClosed(conn)); return; }
                Post(() => { if (clientConnection == conn) { ClientScene.connection = conn; OnClientConnect(conn); } });
                ReadUntilClosed(conn.socket, line => Post(() => { if (clientConnection == conn) ClientReceived(line.Split(' ')); }));
                Post(() => ClientClosed(conn));
            });
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopClient()
        {
            if (clientConnection == null) { ClientScene.ready = false; return; }
            clientConnection.socket.Close();
            clientConnection = ClientScene.connection = null;
            DestroyCopies();
        }

        // A remote client's copies of the players go with its connection.
        static void DestroyCopies()
        {
            ClientScene.ready = false;
            foreach (var identity in NetworkIdentity.spawned.Values) if (identity) Destroy(identity.gameObject);
            NetworkIdentity.spawned.Clear();
        }

        public void StopServer()
        {
            if (NetworkServer.listener != null) NetworkServer.listener.Stop();
            NetworkServer.listener = null;
            foreach (var conn in NetworkServer.connections)
            {
                if (conn.socket != null) conn.socket.Close();
                if (conn.player != null) Destroy(conn.player);
            }
            NetworkServer.connections.Clear();
            NetworkServer.localConnection = null;
            NetworkIdentity.spawned.Clear();
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            ClientScene.ready = false;
            SceneManager.sceneLoaded -= SceneLoaded;
            SceneManager.sceneLoaded += SceneLoaded;
            networkSceneName = newSceneName;
            // Every client loads the scene and is not ready until it says so.
            foreach (var conn in NetworkServer.connections) { conn.isReady = false; conn.Send("scene " + Replication.Write(networkSceneName)); }
            SceneManager.LoadScene(newSceneName);
        }

        // A remote client: a line from its server.
        void ClientReceived(string[] words)
        {
            var copy = words[0] == "scene" || words[0] == "destroy" ? null : Replication.Read("#" + words[1], typeof(GameObject)) as GameObject;
            switch (words[0])
            {
                case "scene":
                    ClientScene.ready = false;
                    networkSceneName = Uri.UnescapeDataString(words[1]);
                    SceneManager.sceneLoaded -= ClientSceneLoaded;
                    SceneManager.sceneLoaded += ClientSceneLoaded;
                    SceneManager.LoadScene(networkSceneName);
                    break;
                case "spawn": if (copy == null) Spawn(words); break;
                case "var": Replication.Set(copy, words[2], words[3], words[4], true); break;
                case "list": Replication.SetEntry(copy, words[2], words[3], int.Parse(words[4]), int.Parse(words[5])); break;
                case "rpc": Replication.Invoke(copy, words, 2); break;
                case "destroy": var gone = Replication.Read(words[1], typeof(GameObject)) as GameObject; if (gone != null) Destroy(gone); break;
            }
        }

        // The remote client is ready in the loaded scene: the server then gives it its player and the copies of the others.
        void ClientSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= ClientSceneLoaded;
            if (ClientScene.connection == null) return;
            ClientScene.ready = true;
            ClientScene.connection.Send("ready");
        }

        // A remote client's copy of a player, with the state the server sent ("Behaviour field value" after its netId and owner flag).
        void Spawn(string[] words)
        {
            var player = Instantiate(playerPrefab);
            DontDestroyOnLoad(player);
            var identity = player.GetComponent<NetworkIdentity>();
            identity.netId = int.Parse(words[1]);
            identity.isLocalPlayer = words[2] == "1";
            NetworkIdentity.spawned[identity.netId] = identity;
            for (int i = 3; i + 2 < words.Length; i += 3) Replication.Set(player, words[i], words[i + 1], words[i + 2], false);
            if (!identity.isLocalPlayer) return;
            clientConnection.player = player;
            StartLocalPlayer(player);
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn.player != null) NetworkServer.Destroy(conn.player);
        }

        // The host's local client becomes ready in the loaded scene and gets its player.
        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            var conn = NetworkServer.localConnection;
            if (conn == null) return;
            conn.isReady = ClientScene.ready = true;
            if (autoCreatePlayer && conn.player == null) AddPlayer(conn);
        }

        // The server's player of a connection; the host's own is its local player.
        void AddPlayer(NetworkConnection conn)
        {
            var player = Instantiate(playerPrefab);
            DontDestroyOnLoad(player);
            conn.player = player;
            var identity = player.GetComponent<NetworkIdentity>();
            identity.owner = conn;
            identity.netId = nextNetId++;
            NetworkIdentity.spawned[identity.netId] = identity;
            if (conn != NetworkServer.localConnection) return;
            identity.isLocalPlayer = true;
            StartLocalPlayer(player);
        }

        static void StartLocalPlayer(GameObject player)
        {
            foreach (var behaviour in player.GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnStartLocalPlayer();
        }

        void ServerAccepted(TcpListener listener, TcpClient socket)
        {
            if (NetworkServer.listener != listener) { socket.Close(); return; }
            var conn = new NetworkConnection(nextConnectionId++) { socket = socket };
            NetworkServer.connections.Add(conn);
            OnServerConnect(conn);
            conn.Send("scene " + Replication.Write(networkSceneName));
            Run(() => { ReadUntilClosed(socket, line => Post(() => ServerReceived(conn, line.Split(' ')))); Post(() => ServerClosed(conn)); });
        }

        // A line from a remote client: it is ready in the scene (and gets its player), or a command on its player.
        void ServerReceived(NetworkConnection conn, string[] words)
        {
            if (!NetworkServer.connections.Contains(conn)) return;
            if (words[0] == "ready")
            {
                conn.isReady = true;
                if (conn.player == null) AddPlayer(conn);
            }
            else if (words[0] == "cmd" && conn.player != null) Replication.Invoke(conn.player, words, 1);
        }

        void ServerClosed(NetworkConnection conn)
        {
            if (!NetworkServer.connections.Remove(conn)) return;
            conn.socket.Close();
            OnServerDisconnect(conn);
        }

        void ClientClosed(NetworkConnection conn)
        {
            if (clientConnection != conn) return;
            clientConnection = null;
            ClientScene.connection = null;
            DestroyCopies();
            conn.socket.Close();
            OnClientDisconnect(conn);
        }

        // Socket threads only wait on sockets; what they learn runs on the main thread before a frame.
        static void ReadUntilClosed(TcpClient socket, Action<string> line)
        {
            try
            {
                var reader = new System.IO.StreamReader(socket.GetStream());
                string read;
                while ((read = reader.ReadLine()) != null) line(read);
            }
            catch (Exception) { }
        }

        static void Run(Action work)
        {
            new Thread(() => { try { work(); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        static void Post(Action work) { mainThread.Enqueue(work); }

        static void RunQueued()
        {
            Action work;
            while (mainThread.TryDequeue(out work)) work();
            if (NetworkServer.active) Replication.Send();
        }

        static void HookFrames()
        {
            EngineHost.BeforeFrame -= RunQueued;
            EngineHost.BeforeFrame += RunQueued;
        }
    }
}
