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
}
