// Stand-in hook for the host program (not a Unity API): it drives the frame loop, input and scene builders of the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        // One frame: BeforeFrame, pending Awake/OnEnable, Start, FixedUpdate + physics steps, Update, Invoke, coroutines,
        // LateUpdate, end-of-frame Destroy, scene loads. Objects the host makes between frames get Awake/OnEnable at the next frame.
        public static void RunFrame(float deltaTime) => Engine.RunFrame(deltaTime, BeforeFrame);
        // Runs at the start of each frame on the main thread (for queued network work).
        public static event Action BeforeFrame;
        // Live root objects of all scenes, DontDestroyOnLoad included.
        public static IEnumerable<GameObject> RootObjects => Engine.objects.Where(o => o.tr._parent == null && !o.destroyed).ToList();
        // SceneManager.LoadScene(name) runs this builder; the objects it makes get Awake/OnEnable when it returns.
        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;
        public static string PlayerPrefsPath { get => path; set { path = value; PlayerPrefs.Unload(); } }
        static string path = "player.prefs";
        // Runs a typed click or text as the frame's input handling would (objects made wake at once, scene loads wait for the frame's end).
        public static void Act(Action action) => Engine.Act(action);
        // Input.GetKeyDown(key) is true in the next frame.
        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void SetTouches(Touch[] touches) => Input.SetTouches(touches);
        // Destroys all objects and clears scene, time, input and coroutine state (between tests); registered scenes stay.
        public static void Reset() => Engine.Reset();
    }
}
