// Stand-in for Unity's UnityEngine services (not the engine): Debug, Time, Input, PlayerPrefs, Resources, Social, Application.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Debug
    {
        public static event Action<string> logged;
        static readonly object gate = new object();
        static void Write(string kind, object m)
        {
            var line = $"[{kind}] {m}";
            lock (gate) { Console.WriteLine(line); logged?.Invoke(line); }
        }
        public static void Log(object m) => Write("Log", m);
        public static void LogWarning(object m) => Write("Warning", m);
        public static void LogError(object m) => Write("Error", m);
        public static void LogException(Exception e) => Write("Exception", e);
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double offset;
        static float last;
        public static float realtimeSinceStartup => (float)(clock.Elapsed.TotalSeconds + offset);
        /// <summary>
        /// Here this is always the live clock, so it moves during a frame; Unity's Time.time stays
        /// fixed from the start of a frame to its end.
        /// </summary>
        public static float time => realtimeSinceStartup;
        public static float deltaTime { get; private set; } = 0.02f;
        public static int frameCount { get; private set; }
        internal static void Tick() { var n = time; deltaTime = Mathf.Clamp(n - last, 0.001f, 1 / 3f); last = n; frameCount++; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool quitRequested;   // stand-in: Quit was called
        public static string lastURL;       // stand-in: the last URL opened
        /// <summary>
        /// This only logs and raises quitRequested, and the loop keeps running; Unity's Quit closes
        /// the player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); quitRequested = true; }
        /// <summary>
        /// This only logs and records the URL, and nothing is opened; Unity hands the URL to the
        /// system.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); lastURL = url; }
        internal static void Reset() { quitRequested = false; lastURL = null; internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080, sleepTimeout = SleepTimeout.SystemSetting;
    }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
    public static class QualitySettings { public static int vSyncCount = 1; }

    public static class Physics
    {
        public static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            if (ignore) ignored.Add((Math.Min(a, b), Math.Max(a, b))); else ignored.Remove((Math.Min(a, b), Math.Max(a, b)));
        }
    }

    public enum KeyCode { Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended }
    public struct Touch { public Vector2 position, deltaPosition; public TouchPhase phase; }

    // Holds what the host or a test presses; edges (Down/Up, touch phases) last one frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();
        static bool held, lastHeld, mDown, mUp;
        static Touch[] cur = new Touch[0], next;
        public static Vector3 mousePosition { get; private set; }
        public static void PressKey(KeyCode k) { lock (pressed) pressed.Add(k); }
        public static void SetMouse(bool held, Vector3 position) { Input.held = held; mousePosition = position; }
        public static void SetTouches(params Touch[] touches) => next = touches;
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        /// <summary>
        /// Only button 0 exists here, so right and middle buttons always read as up, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int b) => b == 0 && held;
        public static bool GetMouseButtonDown(int b) => b == 0 && mDown;
        public static bool GetMouseButtonUp(int b) => b == 0 && mUp;
        public static Touch[] touches => cur;
        public static Touch GetTouch(int i) => cur[i];
        internal static void Tick()
        {
            lock (pressed) { down = new HashSet<KeyCode>(pressed); pressed.Clear(); }
            mDown = held && !lastHeld; mUp = !held && lastHeld; lastHeld = held;
            if (next != null) { cur = next; next = null; }
            else cur = cur.Where(t => t.phase < TouchPhase.Ended).Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }
        internal static void Reset() { lock (pressed) pressed.Clear(); down.Clear(); held = lastHeld = mDown = mUp = false; cur = new Touch[0]; next = null; mousePosition = Vector3.zero; }
    }

    // Kept in memory; KeepIn names a file that keeps them across starts, as a phone does (the host's client: one per player).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string file;
        static T Get<T>(string k, T d) { lock (prefs) return prefs.TryGetValue(k, out var v) && v is T t ? t : d; }
        /// <summary>
        /// When KeepIn has named a file, every set rewrites it at once; Unity keeps changes in
        /// memory until PlayerPrefs.Save or quit.
        /// </summary>
        static void Set(string k, object v) { lock (prefs) { prefs[k] = v; Write(); } }

        // Each value as its kind's letter and text: i, f or s.
        public static void KeepIn(string path)
        {
            file = path;
            if (!System.IO.File.Exists(path)) return;
            var saved = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path));
            lock (prefs)
                foreach (var kv in saved)
                    prefs[kv.Key] = kv.Value[0] == 'i' ? int.Parse(kv.Value.Substring(1)) : kv.Value[0] == 'f'
                        ? float.Parse(kv.Value.Substring(1), CultureInfo.InvariantCulture) : (object)kv.Value.Substring(1);
        }

        static void Write()
        {
            if (file == null) return;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(prefs.ToDictionary(kv => kv.Key, kv =>
                kv.Value is int i ? "i" + i : kv.Value is float f ? "f" + f.ToString("R", CultureInfo.InvariantCulture) : "s" + kv.Value)));
        }
        public static int GetInt(string k, int d = 0) => Get(k, d);
        public static float GetFloat(string k, float d = 0) => Get(k, d);
        public static string GetString(string k, string d = "") => Get(k, d);
        public static void SetInt(string k, int v) => Set(k, v);
        public static void SetFloat(string k, float v) => Set(k, v);
        public static void SetString(string k, string v) => Set(k, v);
        public static bool HasKey(string k) { lock (prefs) return prefs.ContainsKey(k); }
        public static void DeleteAll() { lock (prefs) { prefs.Clear(); Write(); } }
    }

    // The game's art is missing: every path gives a blank placeholder of the asked type, named after the path.
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        public static Object Load(string path, Type type)
        {
            if (type == typeof(Texture)) type = typeof(Texture2D);
            lock (loaded)
            {
                if (!loaded.TryGetValue((path, type), out var o) || !o) loaded[(path, type)] = o = (Object)Activator.CreateInstance(type);
                o.name = path;
                return o;
            }
        }
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>
        /// The asset is loaded at once and handed back inside the request; Unity loads it over
        /// later frames.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load<T>(path) };
    }

    // Google Play Games sign-in is not rebuilt: the host says who is signed in.
    public static class Social
    {
        class User : ILocalUser
        {
            public string userName { get; set; } = "";
            public bool authenticated => userName != "";
            /// <summary>
            /// This reports the current sign-in at once and never tries to sign in, unlike a real
            /// platform's Authenticate.
            /// </summary>
            public void Authenticate(Action<bool> callback) => callback(authenticated);
        }
        public static ILocalUser localUser { get; } = new User();
        public static int leaderboardShown;
        public static void SignIn(string userName) => ((User)localUser).userName = userName ?? "";
        public static void ShowLeaderboardUI() { leaderboardShown++; Debug.Log("Social.ShowLeaderboardUI"); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { string userName { get; } void Authenticate(Action<bool> callback); }
}
