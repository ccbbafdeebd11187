// Stand-in for Unity's UNET networking layer: what a server and its remote clients tell each other, one line of text each,
// words separated by spaces and values escaped. Server to client: scene, spawn (a player's copy with its state), var (a
// changed [SyncVar]), list (a changed SyncListInt entry), rpc, destroy. Client to server: ready, cmd.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    static class Replication
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly Dictionary<Type, FieldInfo[]> synced = new Dictionary<Type, FieldInfo[]>();

        // The [SyncVar] fields and sync lists of each network behaviour of a spawned object, keyed "Behaviour field", with their values' text.
        static List<(string key, bool list, string value)> State(GameObject go)
        {
            var state = new List<(string, bool, string)>();
            foreach (var behaviour in go.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                var type = behaviour.GetType();
                if (!synced.TryGetValue(type, out var fields))
                    synced[type] = fields = type.GetFields(Members).Where(f => f.FieldType == typeof(SyncListInt) || f.IsDefined(typeof(SyncVarAttribute))).ToArray();
                foreach (var field in fields) state.Add((type.Name + " " + field.Name, field.FieldType == typeof(SyncListInt), Text(field.GetValue(behaviour))));
            }
            return state;
        }

        static string Text(object value)
        {
            switch (value)
            {
                case null: return "";
                case SyncListInt list: return string.Join(",", Enumerable.Range(0, list.Count).Select(i => list[i]));
                case Vector3 v: return Text(v.x) + "," + Text(v.y) + "," + Text(v.z);
                case Quaternion q: return Text(q.x) + "," + Text(q.y) + "," + Text(q.z) + "," + Text(q.w);
                case GameObject go:
                    var identity = go.GetComponent<NetworkIdentity>();
                    if (identity != null && identity.netId != 0) return "#" + identity.netId;
                    var path = "";
                    for (var t = go.transform; t != null; t = t.parent) path = "/" + t.name + path;
                    return path;
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        internal static string Write(object value) => Uri.EscapeDataString(Text(value));

        // A value of the given type from its escaped text; a GameObject is a spawned player by "#netId" or a scene object by its path.
        internal static object Read(string word, Type type)
        {
            var text = Uri.UnescapeDataString(word);
            if (type == typeof(Vector3) || type == typeof(Quaternion))
            {
                var n = text.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 3 ? new Vector3(n[0], n[1], n[2]) : (object)new Quaternion(n[0], n[1], n[2], n[3]);
            }
            if (type != typeof(GameObject)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (!text.StartsWith("#")) return text.Length == 0 ? null : GameObject.Find(text);
            return NetworkIdentity.spawned.TryGetValue(int.Parse(text.Substring(1)), out var identity) && identity ? identity.gameObject : null;
        }

        static NetworkBehaviour Behaviour(GameObject go, string type) =>
            go == null ? null : go.GetComponentsInChildren<NetworkBehaviour>(true).FirstOrDefault(b => b.GetType().Name == type);

        static void Run(object target, MethodInfo method, object[] args)
        {
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // "Behaviour method arguments..." of a command or RPC.
        internal static string Call(NetworkBehaviour behaviour, string method, object[] args) =>
            behaviour.GetType().Name + " " + method + string.Concat(args.Select(a => " " + Write(a)));

        // Runs a received call, words[at] onwards, on that behaviour of go.
        internal static void Invoke(GameObject go, string[] words, int at)
        {
            var behaviour = Behaviour(go, words[at]);
            var method = behaviour == null ? null : behaviour.GetType().GetMethod(words[at + 1], Members);
            if (method != null) Run(behaviour, method, method.GetParameters().Select((p, i) => Read(words[at + 2 + i], p.ParameterType)).ToArray());
        }

        // A received value: a sync list's entries (a new copy's), or a sync var whose hook, when it has one, is called with it.
        internal static void Set(GameObject go, string type, string name, string word, bool hook)
        {
            var behaviour = Behaviour(go, type);
            var field = behaviour == null ? null : behaviour.GetType().GetField(name, Members);
            if (field == null) return;
            if (field.GetValue(behaviour) is SyncListInt list)
            {
                foreach (var item in Items(Uri.UnescapeDataString(word))) list.Add(int.Parse(item));
                return;
            }
            var value = Read(word, field.FieldType);
            var hookName = hook ? field.GetCustomAttribute<SyncVarAttribute>().hook : null;
            var method = hookName == null ? null : behaviour.GetType().GetMethod(hookName, Members);
            if (method != null) Run(behaviour, method, new[] { value });
            else field.SetValue(behaviour, value);
        }

        // A received sync list entry: set, or added at the end; the list's Callback runs.
        internal static void SetEntry(GameObject go, string type, string name, int index, int value)
        {
            var behaviour = Behaviour(go, type);
            var list = behaviour == null ? null : behaviour.GetType().GetField(name, Members)?.GetValue(behaviour) as SyncListInt;
            if (list == null) return;
            if (index < list.Count) list[index] = value;
            else list.Add(value);
        }

        static string[] Items(string text) => text.Length == 0 ? new string[0] : text.Split(',');

        // Server, before each frame: a ready remote client gets each player it lacks with its state (its own first); every
        // client gets what changed in the players it has, and the removal of those that are gone.
        internal static void Send()
        {
            foreach (var gone in NetworkIdentity.spawned.Where(kv => !kv.Value).ToList())
            {
                NetworkIdentity.spawned.Remove(gone.Key);
                foreach (var conn in NetworkServer.connections)
                    if (conn.sent.Remove(gone.Key)) conn.Send("destroy " + Write("#" + gone.Key));
            }
            // A host without remote clients (a training) reads no state.
            var remote = NetworkServer.connections.Where(c => c.socket != null).ToList();
            if (remote.Count == 0) return;
            var states = NetworkIdentity.spawned.Values.ToDictionary(i => i.netId, i => State(i.gameObject));
            foreach (var conn in remote)
            {
                var lines = new List<string>();
                foreach (var identity in NetworkIdentity.spawned.Values.OrderBy(i => i.owner != conn).ThenBy(i => i.netId))
                {
                    if (!conn.sent.TryGetValue(identity.netId, out var sent))
                    {
                        if (!conn.isReady) continue;
                        conn.sent[identity.netId] = sent = new Dictionary<string, string>();
                        var spawn = "spawn " + identity.netId + " " + (identity.owner == conn ? 1 : 0);
                        foreach (var (key, _, value) in states[identity.netId])
                            spawn += " " + key + " " + Uri.EscapeDataString(sent[key] = value);
                        lines.Add(spawn);
                        continue;
                    }
                    foreach (var (key, list, value) in states[identity.netId])
                    {
                        var old = sent[key];
                        if (value == old) continue;
                        sent[key] = value;
                        if (!list)
                        {
                            lines.Add("var " + identity.netId + " " + key + " " + Uri.EscapeDataString(value));
                            continue;
                        }
                        string[] before = Items(old), now = Items(value);
                        for (int i = 0; i < now.Length; i++)
                            if (i >= before.Length || before[i] != now[i]) lines.Add("list " + identity.netId + " " + key + " " + i + " " + now[i]);
                    }
                }
                if (lines.Count > 0) conn.Send(string.Join("\n", lines));
            }
        }
    }
}
