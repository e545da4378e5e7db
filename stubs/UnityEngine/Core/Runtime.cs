// Stand-in for the Unity engine: Time, Screen, Input, Application, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This follows the unscaled time summed by Advance, not the wall clock, unlike Unity,
        /// which reports real seconds elapsed since startup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            unscaledTime += dt; time += deltaTime;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; timeScale = 1; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Fixed at 96 here, unlike Unity, which reports the device's DPI.
        /// </summary>
        public static float dpi => 96f;
        /// <summary>
        /// The fullscreen argument is ignored and only the stored size changes, unlike Unity, which
        /// also switches the window mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Touch(int fingerId, Vector2 position, TouchPhase phase) : this()
        {
            this.fingerId = fingerId; this.position = position; this.phase = phase;
        }
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static Touch[] s_Touches = new Touch[0];
        static Vector3 s_Mouse;
        static bool s_Left;
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static Touch GetTouch(int index) => s_Touches[index];
        public static Vector3 mousePosition => s_Mouse;
        /// <summary>
        /// Only button 0 is ever reported as held, unlike Unity, which also reports the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_Left;
        public static bool GetKey(KeyCode key) => held.Contains(key);

        internal static void SetMouse(Vector3 pos, bool left) { s_Mouse = pos; s_Left = left; }
        internal static void SetKey(KeyCode key, bool isDown)
        {
            if (isDown) held.Add(key);
            else held.Remove(key);
        }
        internal static void Reset() { held.Clear(); s_Left = false; s_Mouse = Vector3.zero; s_Touches = new Touch[0]; }
    }

    public static class Application
    {
        internal static string s_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        internal static bool quitRequested;
        public static string dataPath => s_DataPath;
        public static string streamingAssetsPath => s_DataPath + "/StreamingAssets";
        public static string persistentDataPath
        {
            get
            {
                // The folder sits beside the Assets folder here, unlike Unity, which uses a
                // per-user folder named for the company and product.
                string p = Path.GetFullPath(Path.Combine(s_DataPath, "..", "Persistent")).Replace('\\', '/');
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// Both are fixed at true here, unlike Unity, where isPlaying is false in the editor's edit
        /// mode and isFocused becomes false when the application loses focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static void Quit() { quitRequested = true; PlayerPrefs.Save(); }
    }

    public static class Debug
    {
        static string Text(object m) => m == null ? "Null" : m.ToString();
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
        /// <summary>
        /// Draws nothing here, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static readonly object gate = new object();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        // One entry a line: type (i|f|s), tab, key, tab, value; \, tab and line breaks escaped.
        static Dictionary<string, object> Prefs()
        {
            if (prefs != null) return prefs;
            prefs = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return prefs;
            foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string k = Unescape(p[1]), v = Unescape(p[2]);
                if (p[0] == "i" && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) prefs[k] = i;
                else if (p[0] == "f" && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) prefs[k] = f;
                else if (p[0] == "s") prefs[k] = v;
            }
            return prefs;
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
        static T Get<T>(string key, T def) { lock (gate) return Prefs().TryGetValue(key, out var v) && v is T t ? t : def; }
        static void Set(string key, object v) { lock (gate) Prefs()[key] = v; }

        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key) => Get(key, "");
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void DeleteKey(string key) { lock (gate) Prefs().Remove(key); }
        public static void DeleteAll() { lock (gate) Prefs().Clear(); }
        public static void Save()
        {
            lock (gate)
            {
                if (prefs == null) return;
                var sb = new StringBuilder();
                foreach (var kv in prefs)
                {
                    string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(t).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
                }
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }
        internal static void ResetCache() { lock (gate) prefs = null; }
    }
}
