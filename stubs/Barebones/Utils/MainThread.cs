// Stand-in for the master-server framework's utilities: a queue that runs socket-thread work on the main thread at the start of each frame.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Barebones.Utils
{
    public static class MainThread
    {
        private static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();

        static MainThread() { EngineHost.BeforeFrame += RunQueued; }

        /// <summary>Thread-safe; the action runs on the main thread during the next frame's BeforeFrame.</summary>
        public static void Enqueue(Action action) { Queue.Enqueue(action); }

        private static void RunQueued()
        {
            for (int n = Queue.Count; n > 0 && Queue.TryDequeue(out var action); n--)
            {
                try { action(); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }
    }

    public static class Listeners
    {
        /// <summary>Calls each listener but those on engine objects destroyed already (left by an engine reset of the host).</summary>
        public static void Raise(Action listeners)
        {
            if (listeners == null) return;
            foreach (Action listener in listeners.GetInvocationList())
                if (!(listener.Target is UnityEngine.Object o) || o) listener();
        }
    }
}
