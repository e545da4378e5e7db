using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using LordeTraExample;
using StubServers;
using UnityEngine;

// Starts the table app from its start (the example's scenes, Boot) in a fresh working folder,
// with the file servers, the phone relay and a detection feed, and runs its frames.
public static class TableApp
{
    public const int RelayPort = 19988;
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string WorkDir = Path.Combine(Path.GetTempPath(), "lordetra-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
    // The app's data folder (Application.dataPath): a copy of the checkout's 001_LordeTra/Assets in
    // WorkDir, so that what the app and the tests write beside it (Persistent/ with the PlayerPrefs,
    // ExternalCup/, StreamingAssets/) stays out of the checkout.
    public static readonly string Assets = Path.Combine(WorkDir, "Assets");
    static readonly string CheckoutAssets = Path.GetFullPath(Path.Combine(Bin, "../../../../001_LordeTra/Assets"));
    public static readonly string FeedPath = Path.Combine(WorkDir, "feed.txt");
    public static PhoneRelay Relay;
    static FileServer files;
    static ReadServer reads;

    // Relay messages the table sent (JSON without pqend), oldest first.
    public static BlockingCollection<string> Sent => Relay.Received;

    // The feed's first lines: the table's serial number and a working device.
    public const string Head = "serial PQ551234568\nstatus 0\n";

    public static void Start(string feed = Head, int width = 1920, int height = 1080, bool relay = true)
    {
        if (Directory.Exists(WorkDir)) Directory.Delete(WorkDir, true);
        Directory.CreateDirectory(WorkDir);
        foreach (var dir in new[] { "DefaultContent", "PPT2PNG", "PDF2JPG" })
        {
            Directory.CreateDirectory(Path.Combine(WorkDir, dir));
            foreach (var f in Directory.GetFiles(Path.Combine(Bin, dir)))
                File.Copy(f, Path.Combine(WorkDir, dir, Path.GetFileName(f)));
        }
        foreach (var dir in Directory.GetDirectories(CheckoutAssets, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Assets + dir.Substring(CheckoutAssets.Length));
        foreach (var f in Directory.GetFiles(CheckoutAssets, "*", SearchOption.AllDirectories))
            File.Copy(f, Assets + f.Substring(CheckoutAssets.Length));
        Environment.CurrentDirectory = WorkDir;
        if (files == null)
        {
            files = new FileServer(WorkDir);
            files.Start();
            reads = new ReadServer(WorkDir);
            reads.Start();
        }
        StopRelay();
        if (relay) StartRelay();
        Feed(feed);
        Environment.SetEnvironmentVariable("PQ_DETECTION_FEED", FeedPath);
        // The app before this one ends here. Its InputManager's finalizer would release the one
        // detection device at some later GC, in the middle of the next app: do that work now.
        var input = LordeTra.SingletonClass<InputManager>._Instance;
        input.ReleaseByMan();
        GC.SuppressFinalize(input);
        LordeTra.Phone.NetManager.me.Close();
        LordeTra.Phone.NetManager.me.PqmlSockets = null;
        LordeTra.Phone.PhoneStateValue.PhoneStateValues.Clear();
        LordeTra.Phone.PhoneStateValue.spawnPosTouchId = LordeTra.Phone.PhoneStateValue.DEFUALTTOUCHID;
        EngineHost.DataPath = Assets;
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Scenes.RelayPort = RelayPort;
        OceanMainCamera.is_Init = false;
        App.Start(Assets, width, height);
    }

    public static void StartRelay()
    {
        Relay = new PhoneRelay(RelayPort);
        Relay.Start();
    }

    public static void StopRelay()
    {
        if (Relay != null) Relay.Stop();
        Relay = null;
    }

    // Rewrites the detection feed at once, as the device's next frame.
    public static void Feed(string text)
    {
        File.WriteAllText(FeedPath + ".tmp", text);
        File.Copy(FeedPath + ".tmp", FeedPath, true);
    }

    // The detection feed's head with the given objects, then frames for the given game time.
    public static void Frame(string objects, float seconds = 0.2f)
    {
        Feed(Head + objects);
        Run(seconds);
    }

    // Runs frames of 1/30 s for the given game time.
    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30) App.Frame(1f / 30);
    }

    // Runs frames until the condition holds, at most for the given real time (network replies
    // arrive on other threads); false when it never held.
    public static bool RunUntil(Func<bool> condition, float seconds = 10)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            App.Frame(1f / 30);
            Thread.Sleep(5);
        }
        return true;
    }

    // The next message the table sent to the relay that contains the text, within the time.
    public static string NextSent(string contains, float seconds = 10) => NextSent(Sent, contains, seconds);

    // The same for messages another relay received.
    public static string NextSent(BlockingCollection<string> sent, string contains, float seconds = 10)
    {
        string found = null;
        RunUntil(() =>
        {
            while (found == null && sent.TryTake(out var m)) if (m.Contains(contains)) found = m;
            return found != null;
        }, seconds);
        return found;
    }

    // What the app writes to the console (log and errors) while the action runs.
    public static string Logged(Action action)
    {
        TextWriter was = Console.Out, wasError = Console.Error;
        var log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try { action(); }
        finally { Console.SetOut(was); Console.SetError(wasError); }
        return log.ToString();
    }
}
