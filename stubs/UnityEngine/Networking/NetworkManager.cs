// Stand-in for Unity's UNET networking layer: the NetworkManager (host in one process, remote clients over loopback TCP).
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
        static int nextConnectionId = 1;
        static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();

        public void StartHost()
        {
            StartServer();
            var conn = NetworkServer.localConnection = new NetworkConnection(0);
            NetworkServer.connections.Add(conn);
            OnServerConnect(conn);
            OnClientConnect(conn);
        }

        void StartServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, networkPort);
            try { listener.Start(); }
            catch (SocketException e) { throw new UnityException("Cannot listen on port " + networkPort + ": " + e.Message); }
            NetworkServer.listener = listener;
            HookFrames();
            Run(() => { while (true) { var socket = listener.AcceptTcpClient(); Post(() => ServerAccepted(listener, socket)); } });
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
                // The server writes the name of its scene on connect and on each change; the client follows it.
                ReadUntilClosed(conn.socket, name => Post(() => { if (clientConnection == conn) ClientChangeScene(name); }));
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
            if (clientConnection.player != null) Destroy(clientConnection.player);
            clientConnection = ClientScene.connection = null;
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
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            ClientScene.ready = false;
            if (NetworkServer.localConnection != null) NetworkServer.localConnection.isReady = false;
            SceneManager.sceneLoaded -= SceneLoaded;
            SceneManager.sceneLoaded += SceneLoaded;
            networkSceneName = newSceneName;
            foreach (var conn in NetworkServer.connections) SendScene(conn);
            SceneManager.LoadScene(newSceneName);
        }

        static void SendScene(NetworkConnection conn)
        {
            if (conn.socket == null) return;
            var line = System.Text.Encoding.UTF8.GetBytes(networkSceneName + "\n");
            try { conn.socket.GetStream().Write(line, 0, line.Length); } catch (Exception) { }
        }

        void ClientChangeScene(string name)
        {
            ClientScene.ready = true;
            networkSceneName = name;
            SceneManager.sceneLoaded -= ClientSceneLoaded;
            SceneManager.sceneLoaded += ClientSceneLoaded;
            SceneManager.LoadScene(name);
        }

        // The remote client's own player: its changes to its [SyncVar] fields are what its commands would tell the server.
        void ClientSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= ClientSceneLoaded;
            var conn = ClientScene.connection;
            if (conn == null || conn.player != null || !autoCreatePlayer || playerPrefab == null) return;
            AddPlayer(conn);
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn.player != null) Destroy(conn.player);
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

        void AddPlayer(NetworkConnection conn)
        {
            var player = (GameObject)Instantiate(playerPrefab);
            DontDestroyOnLoad(player);
            conn.player = player;
            if (conn != NetworkServer.localConnection && conn != ClientScene.connection) return;
            SyncVars.Sent(conn);
            foreach (var behaviour in player.GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnStartLocalPlayer();
        }

        void ServerAccepted(TcpListener listener, TcpClient socket)
        {
            if (NetworkServer.listener != listener) { socket.Close(); return; }
            var conn = new NetworkConnection(nextConnectionId++) { socket = socket, isReady = true };
            NetworkServer.connections.Add(conn);
            OnServerConnect(conn);
            AddPlayer(conn);
            SendScene(conn);
            Run(() => { ReadUntilClosed(socket, line => Post(() => SyncVars.Received(conn, line))); Post(() => ServerClosed(conn)); });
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
            if (conn.player != null) Destroy(conn.player);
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
            if (ClientScene.connection != null) SyncVars.Send(ClientScene.connection);
        }

        static void HookFrames()
        {
            EngineHost.BeforeFrame -= RunQueued;
            EngineHost.BeforeFrame += RunQueued;
        }
    }
}
