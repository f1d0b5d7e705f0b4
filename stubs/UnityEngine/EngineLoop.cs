// Stand-in for Unity's player loop (not the engine): frames, lifecycle, coroutines, Instantiate, scene loading.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Behaviour> scripts = new List<Behaviour>();
        static readonly List<(Object o, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static bool inFrame;

        public static void Post(Action action) => posted.Enqueue(action);

        public static void Frame()
        {
            inFrame = true;
            Time.Tick(); Input.Tick(); KillDue(); // what was destroyed outside a frame never starts
            while (posted.TryDequeue(out var a)) try { a(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var b in scripts.ToArray()) if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
            // FixedUpdate runs exactly once per frame here, before Update; Unity runs it zero or
            // more times per frame on a fixed timestep.
            Each("FixedUpdate"); Each("Update");
            foreach (var m in scripts.OfType<MonoBehaviour>().ToArray()) foreach (var c in m.routines.ToArray()) c.Step(false);
            Each("LateUpdate");
            inFrame = false;
            EndOfFrame();
        }

        static void Each(string msg) { foreach (var b in scripts.ToArray()) if (b.live && b.started) Send(b, msg); }

        static void EndOfFrame()
        {
            KillDue();
            SceneManagement.SceneManager.LoadPending();
        }

        static void KillDue()
        {
            for (List<(Object o, float at)> due; (due = doomed.Where(d => d.at <= Time.time).ToList()).Count > 0;)
                foreach (var d in due) { doomed.Remove(d); Kill(d.o); }
        }

        public static void RunFor(float seconds)
        {
            var w = System.Diagnostics.Stopwatch.StartNew();
            do { Frame(); Thread.Sleep(5); } while (w.Elapsed.TotalSeconds < seconds);
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var w = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && w.Elapsed.TotalSeconds < timeoutSeconds) { Frame(); if (!done()) Thread.Sleep(5); }
            return done();
        }

        public static void AdvanceClock(float seconds) => Time.offset += seconds;

        public static void Reset()
        {
            foreach (var g in GameObject.all) { g.dead = true; foreach (var c in g.comps) c.dead = true; }
            GameObject.all.Clear(); scripts.Clear(); doomed.Clear(); posted.Clear();
            SceneManagement.SceneManager.Clear(); PlayerPrefs.DeleteAll(); Input.Reset(); Application.Reset();
            Networking.NetworkManager.Reset();
        }

        internal static void Destroy(Object o, float t) => doomed.Add((o, Time.time + t));

        // Destroys at once: OnDisable, then OnDestroy, for the object and everything under it.
        internal static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is Transform t) o = t.gameObject;
            if (o is GameObject g)
            {
                var nodes = g.transform.Subtree().Select(x => x.gameObject).ToList();
                var bs = nodes.SelectMany(n => n.comps.OfType<Behaviour>()).ToList();
                foreach (var b in bs) Off(b);
                foreach (var b in bs) if (b.awoken) Send(b, "OnDestroy");
                g.transform.parent?.kids.Remove(g.transform);
                foreach (var n in nodes) { n.dead = true; GameObject.all.Remove(n); foreach (var c in n.comps) c.dead = true; }
                foreach (var b in bs) scripts.Remove(b);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b) { Off(b); if (b.awoken) Send(b, "OnDestroy"); }
                c.dead = true; c.gameObject.comps.Remove(c); scripts.Remove(c as Behaviour);
            }
            o.dead = true;
        }

        static void Off(Behaviour b)
        {
            if (b.live) { b.live = false; Send(b, "OnDisable"); }
            (b as MonoBehaviour)?.StopAllCoroutines();
        }

        internal static void Added(Component c) { if (c is Behaviour b) { scripts.Add(b); Refresh(b); } }

        internal static void Refresh(GameObject g)
        {
            foreach (var t in g.transform.Subtree().ToList()) foreach (var c in t.gameObject.comps.ToArray()) if (c is Behaviour b) Refresh(b);
        }

        // Awake on first activation, then OnEnable / OnDisable as the script's state changes.
        internal static void Refresh(Behaviour b)
        {
            if (b.IsDead) return;
            var act = b.gameObject.activeInHierarchy;
            if (act && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
            var on = act && b.enabled && !b.IsDead;
            if (on && !b.live) { b.live = true; Send(b, "OnEnable"); }
            else if (!on && b.live) { b.live = false; Send(b, "OnDisable"); }
            if (!act) (b as MonoBehaviour)?.StopAllCoroutines();
        }

        internal static MethodInfo Find(Type t, string name, int argc)
        {
            lock (cache)
            {
                if (cache.TryGetValue((t, name, argc), out var m)) return m;
                for (var x = t; x != null && m == null && x != typeof(Behaviour); x = x.BaseType)
                    m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(i => i.Name == name && i.GetParameters().Length == argc);
                return cache[(t, name, argc)] = m;
            }
        }

        // Calls a message by name (private methods too); an exception is logged, as Unity does.
        internal static void Send(Behaviour b, string name, object arg = null)
        {
            var m = Find(b.GetType(), name, arg == null ? 0 : 1) ?? Find(b.GetType(), name, arg == null ? 1 : 0);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Coroutine Start(MonoBehaviour m, IEnumerator e, string method)
        {
            if (!m.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{m.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = m, root = e, method = method };
            c.stack.Push(e); m.routines.Add(c);
            c.Step(true);
            return c;
        }

        internal static void Register(GameObject g)
        {
            GameObject.all.Add(g);
            scripts.AddRange(g.comps.OfType<Behaviour>());
        }
    }

    public class WaitForSeconds { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
    public class ResourceRequest { public Object asset; }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner; internal IEnumerator root; internal string method;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait; float until; int frame; internal bool done;
        internal bool Stop() { done = true; return true; }

        internal void Step(bool first)
        {
            if (done || (!first && frame == Time.frameCount)) return;
            if (wait is WaitForSeconds && Time.time < until || wait is Coroutine c && !c.done) return;
            frame = Time.frameCount; wait = null;
            while (!done)
            {
                var e = stack.Peek(); bool more;
                try { more = e.MoveNext(); } catch (Exception x) { Debug.LogException(x); stack.Clear(); more = false; }
                if (done) return;
                if (!more)
                {
                    if (stack.Count > 0) stack.Pop();
                    if (stack.Count == 0) { done = true; owner.routines.Remove(this); return; }
                    continue;
                }
                if (e.Current is IEnumerator n) { stack.Push(n); continue; }
                wait = e.Current;
                if (wait is WaitForSeconds w) until = Time.time + w.s;
                return;
            }
        }
    }

    static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object o, Transform parent, bool stay, Action<GameObject> place)
        {
            var src = o as GameObject ?? (o as Component)?.gameObject;
            if (src is null) return o.Dup();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = Tree(src, map);
            foreach (var kv in map.ToList()) Copy(kv.Key, kv.Value, map);
            root.name = src.name + "(Clone)";
            if (parent != null) parent.Adopt(root.transform);
            if (stay || parent == null) { root.transform.position = src.transform.position; root.transform.rotation = src.transform.rotation; }
            place?.Invoke(root);
            foreach (var t in root.transform.Subtree()) EngineLoop.Register(t.gameObject);
            EngineLoop.Refresh(root);
            return (Object)map[o];
        }

        static GameObject Tree(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(true); map[s] = g;
            foreach (var c in s.comps.Where(c => c))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g; g.comps.Add(n); map[c] = n;
            }
            foreach (var k in s.transform.kids) g.transform.Adopt(Tree(k.gameObject, map).transform);
            return g;
        }

        /// <summary>
        /// This gathers every instance field, private ones included, except [NonSerialized] fields
        /// and auto-property backing fields. So Instantiate here copies private fields that Unity
        /// would leave at their initial value unless they are marked [SerializeField].
        /// </summary>
        static FieldInfo[] Fields(Type t)
        {
            lock (fields)
            {
                if (fields.TryGetValue(t, out var f)) return f;
                var l = new List<FieldInfo>();
                for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                    l.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(i => !i.IsDefined(typeof(NonSerializedAttribute)) && !i.Name.StartsWith("<")));
                return fields[t] = l.ToArray();
            }
        }

        static void Copy(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                var v = Map(f.GetValue(from), map);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        static object Re(object v, Dictionary<object, object> map) => v is Object u && map.TryGetValue(u, out var c) ? c : v;

        // Values as Unity serializes them: references into the template point at the copy; lists and arrays are new;
        // [Serializable] classes are copied; other reference types keep the copy's own initial value.
        static object Map(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object _: return Re(v, map);
                case string _: case ValueType _: return v;
                case UnityEventBase e: return e.Clone(x => Re(x, map));
                case Array a:
                    var n = (Array)a.Clone();
                    for (var i = 0; i < a.Length; i++) n.SetValue(Re(a.GetValue(i), map), i);
                    return n;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Re(x, map));
                    return nl;
            }
            if (!v.GetType().IsDefined(typeof(SerializableAttribute), false) || v is Delegate) return Skip;
            var s = RuntimeHelpers.GetUninitializedObject(v.GetType());
            Copy(v, s, map);
            return s;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string active = "", pending;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => new Scene { name = active };

        // Inside a frame the load happens at the end of the frame; outside one, at once.
        public static void LoadScene(string name) { if (EngineLoop.inFrame) pending = name; else Load(name); }

        /// <summary>
        /// This runs a load that LoadScene queued during the frame, after LateUpdate of that same
        /// frame; Unity finishes such a load in the next frame.
        /// </summary>
        internal static void LoadPending() { var p = pending; pending = null; if (p != null) Load(p); }
        internal static void Clear() { active = ""; pending = null; }

        static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError($"Scene '{name}' couldn't be loaded: it is not registered."); return; }
            Debug.Log($"Loading scene {name}");
            foreach (var g in GameObject.all.Where(g => g.transform.parent is null && !g.keep).ToList()) EngineLoop.Kill(g);
            active = name;
            build();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
