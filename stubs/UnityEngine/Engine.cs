// Stand-in for Unity's player loop: lifecycle messages by reflection, frame phases, coroutines, Invoke, Instantiate cloning, Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal const string DdolScene = "DontDestroyOnLoad";
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Component> pending = new List<Component>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> loads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static string activeScene = "", building;
        internal static string NewObjectScene => building ?? activeScene;
        static bool inFrame;
        internal static int mainThread = -1;  // the thread that runs frames
        static int holdAwake;
        // Outside a frame (the host building objects) and while a scene builder or Instantiate runs, Awake/OnEnable wait.
        static bool Deferring => !inFrame || holdAwake > 0;

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            if (methods.TryGetValue((t, name, argc), out var m)) return m;
            for (var k = t; k != null && k != typeof(Component) && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
            return methods[(t, name, argc)] = m;
        }
        // Calls a message method (the one-argument form first when an argument is given); an IEnumerator result runs as a coroutine.
        internal static bool Call(Component c, string name, object arg = null, bool hasArg = false)
        {
            var m = (hasArg ? FindMethod(c.GetType(), name, 1) : null) ?? FindMethod(c.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }
        internal static bool Send(GameObject g, string name, object arg)
        {
            bool any = false;
            if (!g.activeInHierarchy) return false;
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) any |= Call(mb, name, arg, true);
            return any;
        }

        // ---- activation: Awake once when first active, OnEnable/OnDisable on each change ----
        internal static void Sync(Component c)
        {
            if (c is not Behaviour b || c.go == null) return;
            bool active = !b.destroyed && b.go.activeInHierarchy;
            if (active && !b.awoken)
            {
                // Unity runs Awake and OnEnable inside AddComponent or Instantiate; here, outside
                // a frame or inside a scene builder, they wait in pending until FlushPending, so a
                // caller may see a component that has not yet woken.
                if (Deferring) { pending.Add(b); return; }
                b.awoken = true; Call(b, "Awake");
                if (b.destroyed) return;
                active = b.go.activeInHierarchy;
            }
            bool en = active && b.enabled && b.awoken;
            if (en && !b.live) { b.live = true; Call(b, "OnEnable"); }
            else if (!en && b.live) { b.live = false; Call(b, "OnDisable"); }
            if (!active) foreach (var co in coroutines) if (co.owner == b) co.done = true;
        }
        internal static void SyncTree(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) Sync(c);
            foreach (var ch in g.tr.children.ToArray()) SyncTree(ch.go);
        }
        static void FlushPending()
        {
            while (pending.Count > 0 && !Deferring)
            {
                var list = pending.ToArray(); pending.Clear();
                foreach (var c in list) Sync(c);
            }
        }
        internal static IEnumerable<GameObject> Tree(GameObject g, bool includeInactive)
        {
            if (!includeInactive && !g.activeInHierarchy) yield break;
            yield return g;
            foreach (var ch in g.tr.children.ToArray()) foreach (var x in Tree(ch.go, includeInactive)) yield return x;
        }
        internal static IEnumerable<Object> FindAll(Type t) =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToList();
        // "a/b/c" finds an active c whose parents are b then a; a leading '/' asks that a is a root.
        internal static GameObject Find(string path)
        {
            var names = path.Split('/').Where(p => p.Length > 0).ToArray();
            if (names.Length == 0) return null;
            foreach (var g in objects)
            {
                if (g.objName != names[^1] || !g.activeInHierarchy) continue;
                var t = g.tr; bool ok = true;
                for (int i = names.Length - 2; i >= 0 && ok; i--) { t = t._parent; ok = t != null && t.go.objName == names[i]; }
                if (ok && (!path.StartsWith("/") || t._parent == null)) return g;
            }
            return null;
        }

        // ---- destroy ----
        static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject g)
            {
                g.selfActive = false; SyncTree(g);
                foreach (var x in Tree(g, true).ToList())
                {
                    foreach (var c in x.comps.ToArray()) if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
                    foreach (var c in x.comps) c.destroyed = true;
                    x.destroyed = true; objects.Remove(x);
                }
                g.tr._parent?.children.Remove(g.tr);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component"); return; }
                c.destroyed = true;
                if (c is Behaviour b) { Sync(b); if (b.awoken) Call(b, "OnDestroy"); }
                c.go?.comps.Remove(c);
                if (c is MonoBehaviour mb) behaviours.Remove(mb);
            }
            else o.destroyed = true;
            foreach (var co in coroutines) if (co.owner.destroyed) co.done = true;
            invokes.RemoveAll(i => i.owner.destroyed);
        }

        // ---- Instantiate: clone the tree, then copy serialized fields, remapping references into the clone ----
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // An Object that is neither a GameObject nor a Component is copied memberwise, so its
            // lists and other reference fields stay shared with the original, whereas Unity's
            // Instantiate copies it through serialization.
            if (srcGo == null) { var copy = original.ShallowClone(); copy.objName = original.objName + "(Clone)"; return copy; }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            holdAwake++;
            try
            {
                clone = CloneTree(srcGo, map);
                foreach (var kv in map.ToList()) if (kv.Key is Component sc) CopyFields(sc, kv.Value, map);
                clone.objName = srcGo.objName + "(Clone)";
                clone.sceneName = NewObjectScene;
                if (parent != null) clone.tr.SetParent(parent, worldStays);
                if (pos.HasValue) { clone.tr.position = pos.Value; clone.tr.rotation = rot.Value; }
            }
            finally { holdAwake--; }
            SyncTree(clone);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.objName) { layer = src.layer, tag = src.tag, selfActive = src.selfActive };
            map[src] = g;
            foreach (var c in src.comps) map[c] = g.AddRaw(c.GetType());
            foreach (var ch in src.tr.children)
            {
                var cg = CloneTree(ch.go, map);
                cg.tr._parent = g.tr; g.tr.children.Add(cg.tr);
            }
            return g;
        }
        static readonly Assembly engineAsm = typeof(Engine).Assembly;
        // Engine types copy all their state; project types copy what Unity serializes (public or [SerializeField], serializable types).
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    bool engine = t.Assembly == engineAsm;
                    if (!engine && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, engine));
                }
        }
        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || (t.IsArray && Serializable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
            || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract);
        static object CloneValue(object v, Dictionary<object, object> map, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Delegate d:  // listeners on objects inside the clone are retargeted to their clones
                    return Delegate.Combine(d.GetInvocationList().Select(p => p.Target != null && map.TryGetValue(p.Target, out var nt)
                        ? Delegate.CreateDelegate(p.GetType(), nt, p.Method) : Closure(p, map)).ToArray());
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, engine), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in list) nl.Add(CloneValue(x, map, engine));
                return nl;
            }
            if (v is IDictionary && t.IsGenericType) return Activator.CreateInstance(t, v);
            if (v is UnityEventBase || t.Assembly == engineAsm || (!engine && t.IsDefined(typeof(SerializableAttribute), false)))
            {
                var n = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        // A listener with arguments (a closure, as the inspector's calls with an argument) gets a copy whose captured objects are the clone's.
        static Delegate Closure(Delegate p, Dictionary<object, object> map)
        {
            if (p.Target == null || !p.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) return p;
            var target = map[p.Target] = RuntimeHelpers.GetUninitializedObject(p.Target.GetType());
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(target, f.GetValue(p.Target) is var v && (v is Object || v is Delegate) ? CloneValue(v, map, true) : v);
            return Delegate.CreateDelegate(p.GetType(), target, p.Method);
        }

        // Runs the host's input as a frame's input handling does: Instantiate wakes objects at once, scene loads wait for the frame's end.
        internal static void Act(Action action)
        {
            if (inFrame) { action(); return; }
            inFrame = true; mainThread = Environment.CurrentManagedThreadId;
            try { action(); }
            finally { inFrame = false; }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, name = name ?? NameOf(routine) };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        static string NameOf(IEnumerator e)  // the iterator method's name from the compiler's "<Name>d__N" type
        {
            var n = e.GetType().Name; int a = n.IndexOf('<'), b = n.IndexOf('>');
            return a >= 0 && b > a ? n.Substring(a + 1, b - a - 1) : n;
        }
        // Runs the coroutine up to its next wait; a yielded IEnumerator runs nested.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y; c.frame = Time.frameCount;
                c.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return;
            }
        }
        static void RunCoroutines(bool fixedStep)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                bool ready = fixedStep ? c.wait is WaitForFixedUpdate : c.frame != Time.frameCount && c.wait switch
                {
                    WaitForFixedUpdate _ => false,
                    WaitForSeconds _ => Time.time >= c.resumeAt,
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => true
                };
                if (ready) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- frame ----
        static float fixedAccum;
        internal static void RunFrame(float dt, Action before)
        {
            if (inFrame) throw new InvalidOperationException("RunFrame is not re-entrant");
            inFrame = true; mainThread = Environment.CurrentManagedThreadId;
            try
            {
                Time.BeginFrame(dt);
                Input.BeginFrame();
                try { before?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
                FlushPending();
                // A behaviour whose GameObject is already queued for destruction never starts.
                foreach (var b in behaviours.ToArray())
                    if (b.live && !b.started && !b.destroyed && !destroyQueue.Contains(b.go)) { b.started = true; Call(b, "Start"); }
                fixedAccum += Time.deltaTime;
                // Unity bounds catch-up by maximumDeltaTime; this loop instead runs at most 20
                // fixed steps and then drops the rest: with fixedDeltaTime 0.02 and a 1 s frame,
                // 20 steps run and the remaining 0.6 s is discarded, not carried.
                for (int steps = 0; fixedAccum >= Time.fixedDeltaTime; steps++)
                {
                    fixedAccum -= Time.fixedDeltaTime;
                    if (steps == 20) { fixedAccum = 0; break; }
                    Time.BeginFixed();
                    try { Each("FixedUpdate"); Physics.Step(Time.fixedDeltaTime); RunCoroutines(true); }
                    finally { Time.EndFixed(); }
                }
                Drag();
                Each("Update");
                foreach (var i in invokes.ToArray())
                    if (Time.time >= i.at && invokes.Remove(i) && i.owner.go.activeInHierarchy) Call(i.owner, i.name);
                RunCoroutines(false);
                Each("LateUpdate");
                for (int i = 0; i < destroyQueue.Count; i++) DestroyNow(destroyQueue[i]);
                destroyQueue.Clear();
                while (loads.Count > 0) { var l = loads[0]; loads.RemoveAt(0); LoadNow(l.name, l.mode, l.op); }
            }
            finally { inFrame = false; }
        }
        // The event system's drag: the first touch's Began picks the live IDragHandler whose rect holds it, each Moved drags it.
        static MonoBehaviour dragged;
        /// <summary>
        /// Unlike Unity's EventSystem there is no raycast, drag threshold, OnBeginDrag or mouse:
        /// the handler is the first live match in behaviours order, not the topmost graphic, and it
        /// must sit on the touched object itself rather than on a parent.
        /// </summary>
        static void Drag()
        {
            if (Input.touchCount == 0) return;
            var t = Input.GetTouch(0);
            if (t.phase == TouchPhase.Began)
                dragged = behaviours.FirstOrDefault(b => b.live && b is EventSystems.IDragHandler && b.transform is RectTransform r
                    && RectTransformUtility.RectangleContainsScreenPoint(r, t.position));
            else if (t.phase == TouchPhase.Moved && dragged != null && dragged.live)
                ((EventSystems.IDragHandler)dragged).OnDrag(new EventSystems.PointerEventData(null) { position = t.position, delta = t.deltaPosition });
        }
        static void Each(string message)
        {
            foreach (var b in behaviours.ToArray()) if (b.live && b.started && !b.destroyed) Call(b, message);
        }

        // ---- scenes: a load asked for during a frame happens at its end ----
        internal static void RequestLoad(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (inFrame) loads.Add((name, mode, op)); else LoadNow(name, mode, op);
        }
        static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in objects.Where(o => o.tr._parent == null && o.sceneName != DdolScene).ToList()) DestroyNow(g);
                activeScene = name;
            }
            var prev = building; building = name; holdAwake++;
            // A name with no registered builder still unloads the old scene in Single mode,
            // becomes the active scene and raises the loaded event over an empty build, whereas
            // Unity logs an error and loads nothing.
            try { if (scenes.TryGetValue(name, out var build)) build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { holdAwake--; building = prev; }
            bool wasIn = inFrame; inFrame = true;
            try { FlushPending(); } finally { inFrame = wasIn; }
            op?.Done();
            SceneManager.RaiseLoaded(new Scene(name), mode);
        }

        internal static void Reset()
        {
            foreach (var g in objects.Where(o => o.tr._parent == null).ToList()) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); pending.Clear(); loads.Clear();
            activeScene = ""; building = null; fixedAccum = 0; holdAwake = 0;
            Time.Reset(); Input.Reset(); PlayerPrefs.Unload(); Physics.Reset();
        }
    }
}
