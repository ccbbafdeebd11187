// Stand-in for Unity's UNET networking layer: attributes, sync list, connection, identity and the static server/client-scene state.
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

    // A plain list that reports every change to its Callback (host mode: nothing is sent).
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

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady;
        internal GameObject player;
        internal TcpClient socket;
        internal readonly Dictionary<string, string> syncVarsSent = new Dictionary<string, string>();
        public NetworkConnection(int id) { connectionId = id; }
    }

    public static class NetworkServer
    {
        public static bool active { get { return listener != null; } }
        internal static TcpListener listener;
        internal static NetworkConnection localConnection;
        internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        public static void Destroy(GameObject go) { Object.Destroy(go); }

        // The connection whose player is go or one of go's parents.
        internal static NetworkConnection OwnerOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var conn in connections)
                    if (conn.player == t.gameObject) return conn;
                if (ClientScene.connection != null && ClientScene.connection.player == t.gameObject) return ClientScene.connection;
            }
            return null;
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
        public bool isLocalPlayer { get { var c = NetworkServer.OwnerOf(transform); return c != null && (c == NetworkServer.localConnection || c == ClientScene.connection); } }
        public NetworkConnection connectionToClient { get { return NetworkServer.OwnerOf(transform); } }

        public virtual void OnStartLocalPlayer() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }
}
