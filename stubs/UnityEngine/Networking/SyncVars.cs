// Stand-in for Unity's UNET networking layer: a remote client's player tells the server its changed [SyncVar] values and int sync lists (what its commands set), one line each.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    static class SyncVars
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        static void ForEach(GameObject player, Action<NetworkBehaviour, FieldInfo> action)
        {
            foreach (var behaviour in player.GetComponentsInChildren<NetworkBehaviour>(true))
                foreach (var field in behaviour.GetType().GetFields(Members))
                    if (field.FieldType == typeof(SyncListInt) || field.IsDefined(typeof(SyncVarAttribute)) && (field.FieldType.IsPrimitive || field.FieldType == typeof(string)))
                        action(behaviour, field);
        }

        static string Text(object value)
        {
            var list = value as SyncListInt;
            if (list != null) return string.Join(",", Enumerable.Range(0, list.Count).Select(i => list[i]));
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        // Sends "Behaviour field value" for each value that changed since it was last sent.
        internal static void Send(NetworkConnection conn)
        {
            if (conn.player == null) return;
            ForEach(conn.player, (behaviour, field) =>
            {
                string key = behaviour.GetType().Name + " " + field.Name, value = Text(field.GetValue(behaviour));
                if (conn.syncVarsSent.TryGetValue(key, out var sent) && sent == value) return;
                conn.syncVarsSent[key] = value;
                var line = System.Text.Encoding.UTF8.GetBytes(key + " " + value.Replace('\n', ' ') + "\n");
                try { conn.socket.GetStream().Write(line, 0, line.Length); } catch (Exception) { }
            });
        }

        // The values the new player starts with count as sent.
        internal static void Sent(NetworkConnection conn)
        {
            ForEach(conn.player, (behaviour, field) => conn.syncVarsSent[behaviour.GetType().Name + " " + field.Name] = Text(field.GetValue(behaviour)));
        }

        // Sets the value on the server's player of that connection and calls the field's hook.
        internal static void Received(NetworkConnection conn, string line)
        {
            var words = line.Split(' ', 3);
            if (conn.player == null || words.Length < 3) return;
            ForEach(conn.player, (behaviour, field) =>
            {
                if (behaviour.GetType().Name != words[0] || field.Name != words[1]) return;
                var list = field.GetValue(behaviour) as SyncListInt;
                if (list != null)
                {
                    list.Clear();
                    foreach (var item in words[2].Split(',', StringSplitOptions.RemoveEmptyEntries)) list.Add(int.Parse(item));
                    return;
                }
                var value = Convert.ChangeType(words[2], field.FieldType, CultureInfo.InvariantCulture);
                var hook = field.GetCustomAttribute<SyncVarAttribute>().hook;
                var method = hook == null ? null : behaviour.GetType().GetMethod(hook, Members);
                if (method != null) method.Invoke(behaviour, new[] { value });
                else field.SetValue(behaviour, value);
            });
        }
    }
}
