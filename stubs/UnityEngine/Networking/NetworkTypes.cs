// Stand-in for Unity's UNET networking layer: attributes, sync list, identity, client, connection, the static server/client-scene state and NetworkBehaviour.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class NetworkSettingsAttribute : Attribute { public int channel; public float sendInterval; }

    // A plain list that reports every change to its Callback; a server's changed entries reach the clients' copies (Replication).
    [Serializable]
    public class SyncList<T>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_SET }
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public SyncListChanged Callback;
        readonly List<T> items = new List<T>();

        public int Count { get { return items.Count; } }
        public T this[int i] { get { return items[i]; } set { items[i] = value; Changed(Operation.OP_SET, i); } }
        public void Add(T item) { items.Add(item); Changed(Operation.OP_ADD, items.Count - 1); }
        public void Clear() { items.Clear(); Changed(Operation.OP_CLEAR, 0); }
        void Changed(Operation op, int index) { if (Callback != null) Callback(op, index); }
    }

    [Serializable]
    public class SyncListInt : SyncList<int> { }

    public class NetworkReader { }
    public class NetworkWriter { }

    // A spawned player is named by its netId on the server and on every client (0: not spawned).
    public class NetworkIdentity : MonoBehaviour
    {
        internal int netId;
        internal bool isLocalPlayer;
        internal NetworkConnection owner;
        internal static readonly Dictionary<int, NetworkIdentity> spawned = new Dictionary<int, NetworkIdentity>();
    }

    // The local client StartHost returns.
    public class NetworkClient { }

    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady;
        internal GameObject player;
        internal TcpClient socket;
        // What this remote client got of each spawned object: netId -> "Behaviour field" -> value.
        internal readonly Dictionary<int, Dictionary<string, string>> sent = new Dictionary<int, Dictionary<string, string>>();
        public NetworkConnection(int id) { connectionId = id; }

        internal void Send(string lines)
        {
            if (socket == null) return;
            var bytes = System.Text.Encoding.UTF8.GetBytes(lines + "\n");
            try { socket.GetStream().Write(bytes, 0, bytes.Length); } catch (Exception) { }
        }
    }

    public static class NetworkServer
    {
        public static bool active { get { return listener != null; } }
        internal static TcpListener listener;
        internal static NetworkConnection localConnection;
        internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        // Removed here and on every client: a spawned player when the next frame finds it gone, a scene object by its path at once.
        public static void Destroy(GameObject go)
        {
            var identity = go.GetComponent<NetworkIdentity>();
            if (identity == null || identity.netId == 0)
                foreach (var conn in connections) if (conn.isReady) conn.Send("destroy " + Replication.Write(go));
            Object.Destroy(go);
        }
    }

    public static class ClientScene
    {
        public static bool ready { get; internal set; }
        // A remote client's connection to its server.
        internal static NetworkConnection connection;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer { get { return NetworkServer.active; } }
        public bool isClient { get { return NetworkServer.localConnection != null || ClientScene.connection != null; } }
        public bool isLocalPlayer { get { var identity = Identity; return identity != null && identity.isLocalPlayer; } }
        public NetworkConnection connectionToClient { get { var identity = Identity; return identity != null ? identity.owner : null; } }

        internal NetworkIdentity Identity
        {
            get
            {
                NetworkIdentity identity = null;
                for (var t = transform; t != null && identity == null; t = t.parent) identity = t.GetComponent<NetworkIdentity>();
                return identity;
            }
        }

        public virtual void OnStartLocalPlayer() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        // The woven prologue of each [Command] method: a remote client sends the call on its own player to the server, where
        // it runs on the server's copy; true when the method must not run here. On a host or server it is a plain call.
        protected bool SendCommand(string method, object[] args)
        {
            if (NetworkServer.active || ClientScene.connection == null) return false;
            if (isLocalPlayer) ClientScene.connection.Send("cmd " + Replication.Call(this, method, args));
            else Debug.LogWarning("Trying to send command for object without authority: " + method);
            return true;
        }

        // The woven prologue of each [ClientRpc] method: a server sends the call to every remote client that has this object;
        // a host (a server with its own client) then runs it here too.
        protected bool SendRpc(string method, object[] args)
        {
            if (!NetworkServer.active) return false;
            var identity = Identity;
            if (identity != null)
                foreach (var conn in NetworkServer.connections)
                    if (conn.sent.ContainsKey(identity.netId)) conn.Send("rpc " + identity.netId + " " + Replication.Call(this, method, args));
            return NetworkServer.localConnection == null;
        }
    }
}
