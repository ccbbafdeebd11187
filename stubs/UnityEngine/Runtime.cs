// Stand-in for Unity's runtime services: Time, Debug, Application, Screen, PlayerPrefs (file-backed), Input, Resources, yield instructions, inspector attributes, Social.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace UnityEngine
{
    public static class Time
    {
        static float _time, _delta, _fixedTime;
        static bool inFixed;
        public static float fixedDeltaTime = 0.02f;
        internal static int frameCount;
        // Inside FixedUpdate and physics, time and deltaTime are the fixed ones, as in Unity.
        public static float time => inFixed ? _fixedTime : _time;
        public static float deltaTime => inFixed ? fixedDeltaTime : _delta;
        internal static void BeginFrame(float dt) { frameCount++; _delta = Mathf.Clamp(dt, 0f, 1f / 3f); _time += _delta; }
        internal static void BeginFixed() { _fixedTime += fixedDeltaTime; inFixed = true; }
        internal static void EndFixed() => inFixed = false;
        internal static void Reset() { _time = _delta = _fixedTime = 0; frameCount = 0; inFixed = false; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message, string trace = "")
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type switch { LogType.Warning => "Warning: ", LogType.Log => "", _ => "Error: " } + text);
            Application.RaiseLog(text, trace, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        /// <summary>
        /// The context object is ignored in this stub, whereas Unity uses it to link the message to
        /// that object in the editor.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e)
        {
            var trace = e.StackTrace ?? "";
            var at = trace.Split('\n')[0].Trim();
            Write(LogType.Exception, e.GetType().Name + ": " + e.Message + (at.Length > 0 ? " (" + at + ")" : ""), trace);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        // Raised by Quit: the host program decides how to end.
        public static event Action quitting;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always "1.0" in this stub; Unity returns the application version set in the project's
        /// Player Settings.
        /// </summary>
        public static string version => "1.0";
        // Like Unity, logMessageReceived only hears logs written on the main thread.
        internal static void RaiseLog(string text, string trace, LogType type)
        {
            if (Engine.mainThread == -1 || Engine.mainThread == Environment.CurrentManagedThreadId) logMessageReceived?.Invoke(text, trace, type);
        }
        /// <summary>
        /// This stub only logs the URL; Unity asks the operating system to open it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit()
        {
            foreach (var b in Engine.behaviours.ToArray()) if (!b.destroyed) Engine.Call(b, "OnApplicationQuit");
            quitting?.Invoke();
        }
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub; Unity reports the current screen or window size in
        /// pixels.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
    /// <summary>
    /// Only stored in this stub; in Unity it sets how many vertical blanks pass between frames.
    /// </summary>
    public static class QualitySettings { public static int vSyncCount { get; set; } = 1; }

    // Stored as key=value lines (escaped) in EngineHost.PlayerPrefsPath, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;
        static Dictionary<string, string> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, string>();
                if (File.Exists(EngineHost.PlayerPrefsPath))
                    foreach (var line in File.ReadAllLines(EngineHost.PlayerPrefsPath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) data[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return data;
            }
        }
        internal static void Unload() => data = null;
        static string Get(string key) => Data.TryGetValue(key, out var v) ? v : null;
        static void Put(string key, string v) { Data[key] = v; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void SetInt(string key, int value) => Put(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Put(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Put(key, value ?? "");
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteAll() { Data.Clear(); Save(); }
        static void Save()
        {
            var path = Path.GetFullPath(EngineHost.PlayerPrefsPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, Data.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }
    public enum KeyCode { None = 0, Escape = 27 }

    // Fed by EngineHost: a pressed key is down for the next frame; touches stay until changed, Began/Moved last one frame
    // (then the finger rests), Ended/Canceled fingers are lifted after one frame. The first touch also drives the mouse.
    // A Moved touch given without a delta moves from the finger's last position.
    public static class Input
    {
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static Touch[] set = new Touch[0], current = new Touch[0];
        static Vector3 mouse;
        internal static void Press(KeyCode k) { lock (queued) queued.Add(k); }
        internal static void SetTouches(Touch[] t)
        {
            lock (queued)
                set = (t ?? new Touch[0]).Select((n, i) =>
                {
                    if (n.phase == TouchPhase.Moved && n.deltaPosition == Vector2.zero && i < set.Length) n.deltaPosition = n.position - set[i].position;
                    return n;
                }).ToArray();
        }
        internal static void BeginFrame()
        {
            lock (queued)
            {
                down.Clear(); down.UnionWith(queued); queued.Clear();
                current = set;
                set = set.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                         .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
                if (current.Length > 0) mouse = current[0].position;
            }
        }
        internal static void Reset() { lock (queued) { queued.Clear(); down.Clear(); set = current = new Touch[0]; mouse = Vector3.zero; } }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static Touch[] touches => (Touch[])current.Clone();
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];
        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButton(int button) => button == 0 && current.Length > 0 && current[0].phase != TouchPhase.Ended && current[0].phase != TouchPhase.Canceled;
        public static bool GetMouseButtonUp(int button) => button == 0 && current.Length > 0 && current[0].phase == TouchPhase.Ended;
    }

    public class ResourceRequest : AsyncOperation { public Object asset => null; }
    // No art is shipped: every load finds nothing.
    public static class Resources
    {
        public static Object Load(string path) => null;
        public static Object Load(string path, Type systemTypeInstance) => null;
        public static T Load<T>(string path) where T : Object => null;
        /// <summary>
        /// The request is already done when returned in this stub, while Unity's asynchronous load
        /// usually completes over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { var r = new ResourceRequest(); r.Done(); return r; }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner; internal System.Collections.IEnumerator root; internal string name; internal bool done;
        internal readonly Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
        internal object wait; internal int frame; internal float resumeAt;
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0.9f;
        internal void Done() => isDone = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These stubs discard their header, tooltip and range arguments, while Unity's attributes keep
    /// them in public fields (header, tooltip, min and max) for the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    // AddComponent adds the required component first when it is missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { internal readonly Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }

    /// <summary>
    /// Draws nothing in this stub; Unity draws the line in the Scene view when it is called from
    /// gizmo drawing callbacks.
    /// </summary>
    public static class Gizmos { public static void DrawLine(Vector3 from, Vector3 to) { } }

    public static class Social
    {
        // No platform is linked here; the Play Games stand-in sets Active.
        public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
        public static SocialPlatforms.ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool, string> callback);
        string userName { get; }
        bool authenticated { get; }
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }
    // The platform without a linked service: sign-in fails, scores are logged.
    public class Local : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public string userName => "";
        public bool authenticated => false;
        public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "No social platform");
        public void ReportScore(long score, string board, Action<bool> callback) { Debug.Log("ReportScore " + score + " to " + board); callback?.Invoke(true); }
        public void ShowLeaderboardUI() => Debug.Log("ShowLeaderboardUI");
    }
}
