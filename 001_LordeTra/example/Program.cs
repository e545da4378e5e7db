// The host's part: starts the table app on the engine stand-in, runs its frames in real time and
// delivers the input lines read on standard input as the engine would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace LordeTraExample
{
    /// <summary>
    /// Drives the app in real time from text commands. App collects input lines between frames:
    /// fingers stay in a dictionary across frames, and keys count as pressed for one frame only.
    /// Frame hands both to the engine, then ages them. Main reads the options, starts a background
    /// thread that queues standard-input lines, and starts the app. It then runs fixed 1/30 s
    /// frames, feeding queued lines to Input before each one and sleeping to stay on the wall
    /// clock, until a quit is requested or the given seconds have passed.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Touches keyed by finger id. A finger stays here until its "up" touch has been delivered
        /// to one frame.
        /// </summary>
        static readonly Dictionary<int, Touch> touches = new Dictionary<int, Touch>();
        /// <summary>
        /// Keys pressed since the last frame. Frame releases them afterwards, so one "key" line
        /// reads as a single one-frame press.
        /// </summary>
        static readonly List<KeyCode> keys = new List<KeyCode>();

        // Loads the main ocean scene on a fresh engine, as the player does at start.
        public static void Start(string dataPath, int width, int height)
        {
            EngineHost.Reset();
            touches.Clear();
            EngineHost.DataPath = dataPath;
            Screen.SetResolution(width, height, true);
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("LordeTraProject");
        }

        // One input line: click <path> | touch down|move|up <id> <x> <y> | key <KeyCode> | type <path> <text>
        // | send <path> <method> [<text>] (the platform's message to an object, as Unity's SendMessage)
        public static void Input(string line)
        {
            // Empty entries are dropped, so runs of spaces in typed or sent text collapse: "type F
            // a   b" sets the text to "a b".
            var p = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Every command needs a verb and at least one argument. Shorter lines and unknown
            // verbs do nothing.
            if (p.Length < 2) return;
            switch (p[0])
            {
                case "click":
                    var go = GameObject.Find(p[1]);
                    if (go == null) Debug.LogError("no active object " + p[1]);
                    else EngineHost.Click(go);
                    break;
                case "touch":
                    int id = int.Parse(p[2]);
                    // Coordinates are parsed with the invariant culture, so "12.5" reads the same
                    // in any locale.
                    var pos = new Vector2(float.Parse(p[3], CultureInfo.InvariantCulture), float.Parse(p[4], CultureInfo.InvariantCulture));
                    // Any word other than "down" or "up" counts as a move.
                    var phase = p[1] == "down" ? TouchPhase.Began : p[1] == "up" ? TouchPhase.Ended : TouchPhase.Moved;
                    var t = new Touch(id, pos, phase);
                    // The delta is set only for a finger already held, from its last stored
                    // position.
                    if (touches.TryGetValue(id, out var old)) t.deltaPosition = pos - old.position;
                    // A later line for the same finger before the next frame replaces this one, so
                    // the frame sees only the last phase.
                    touches[id] = t;
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), p[1]);
                    EngineHost.SetKey(key, true);
                    keys.Add(key);
                    break;
                case "type":
                    var field = GameObject.Find(p[1])?.GetComponent<InputField>();
                    if (field == null) { Debug.LogError("no active input field " + p[1]); break; }
                    field.text = string.Join(" ", p.Skip(2));
                    // Invoked by hand so end-of-edit listeners run as if the user had finished
                    // typing.
                    field.onEndEdit.Invoke(field.text);
                    break;
                case "send":
                    var target = GameObject.Find(p[1]);
                    if (target == null) Debug.LogError("no active object " + p[1]);
                    else if (p.Length > 3) target.SendMessage(p[2], string.Join(" ", p.Skip(3)), SendMessageOptions.RequireReceiver);
                    else target.SendMessage(p[2], SendMessageOptions.RequireReceiver);
                    break;
            }
        }

        public static void Frame(float dt)
        {
            // The engine gets a snapshot of all held fingers for this frame.
            EngineHost.SetTouches(touches.Values.ToArray());
            EngineHost.Frame(dt);
            foreach (var k in keys) EngineHost.SetKey(k, false);
            keys.Clear();
            // Iterates over a copy because the loop removes and replaces dictionary entries.
            foreach (var t in touches.Values.ToArray())
            {
                var next = t;
                next.phase = TouchPhase.Stationary;
                next.deltaPosition = Vector2.zero;
                // An ended finger is dropped after its one frame. Others become Stationary with
                // zero delta until another line moves them.
                if (t.phase == TouchPhase.Ended) touches.Remove(t.fingerId);
                else touches[t.fingerId] = next;
            }
        }
    }

    static class Program
    {
        // LordeTraExample.exe [seconds] [--size WxH] [--data <Assets>] [--port <relay>] [--remote <host>] [--app <path>]...
        static int Main(string[] args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // The working directory is set to the executable's folder, so the LordeTraExt folders
            // read through Environment.CurrentDirectory resolve next to it.
            Environment.CurrentDirectory = baseDir;
            // Default data folder, four levels above the executable.
            string data = Path.GetFullPath(Path.Combine(baseDir, "../../../../Assets"));
            int width = 3840, height = 2160;
            // With no seconds argument, the loop runs until the app asks to quit.
            double seconds = double.MaxValue;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--size":
                        // Expects WxH: "1920x1080" gives width 1920 and height 1080.
                        var wh = args[++i].Split('x');
                        width = int.Parse(wh[0]);
                        height = int.Parse(wh[1]);
                        break;
                    case "--data": data = Path.GetFullPath(args[++i]); break;
                    case "--port": Scenes.RelayPort = int.Parse(args[++i]); break;
                    case "--remote": Scenes.RemoteHost = args[++i]; break;
                    case "--app": Scenes.Apps.Add(args[++i]); break;
                    // Any argument that is not an option is the run length in seconds.
                    default: seconds = double.Parse(args[i], CultureInfo.InvariantCulture); break;
                }
            }
            var lines = new ConcurrentQueue<string>();
            // A background thread, so a blocking ReadLine never stalls frames or keeps the process
            // alive. The concurrent queue carries lines to the frame loop.
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();

            App.Start(data, width, height);
            const float dt = 1f / 30;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Time is counted in frames, so 10 seconds runs 300 frames at 1/30 s.
            for (long frame = 0; !EngineHost.QuitRequested && frame * dt < seconds; frame++)
            {
                while (lines.TryDequeue(out var line)) App.Input(line);
                App.Frame(dt);
                // Sleeps until this frame's scheduled end. Frame 2 ends at 100 ms, so at 90 ms
                // elapsed it sleeps 10 ms. If it is late, it does not sleep, and later frames run
                // back to back until they catch up.
                int wait = (int)((frame + 1) * dt * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
            UnityEngine.Debug.Log("app ended");
            return 0;
        }
    }
}
