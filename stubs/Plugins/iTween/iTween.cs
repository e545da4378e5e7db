// Stand-in for iTween: a component added to the target that animates it over frames and sends onupdate/oncomplete by SendMessage.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Any other ease name given as a string makes Enum.Parse throw here; iTween has many more
    /// curves, such as easeInQuad.
    /// </summary>
    public enum EaseType { easeOutExpo, linear }

    string kind;
    Hashtable args;
    Func<iTween, Func<float, object>> setup;
    Func<float, object> apply;
    float time, running, distance;
    EaseType ease;
    bool stopped;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0) { Debug.LogError("Tween Error: Hash requires an even number of arguments!"); return null; }
        var h = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "value", t =>
        {
            // Only Vector2 from and to work here, as other types fail the cast; iTween's ValueTo
            // also takes float, Vector3, Color and Rect.
            Vector2 a = (Vector2)t.args["from"], b = (Vector2)t.args["to"];
            t.distance = (b - a).magnitude;
            return f => a + (b - a) * f;
        });
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", t =>
        {
            var tr = t.transform;
            Vector3 s = tr.position, e = t.Target("position", s);
            t.distance = (e - s).magnitude;
            return f => { tr.position = s + (e - s) * f; return null; };
        });
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", t =>
        {
            var tr = t.transform;
            Vector3 s = tr.eulerAngles, e = t.Target("rotation", s);
            // each axis turns the shorter way round
            e = s + new Vector3(Wrap(e.x - s.x), Wrap(e.y - s.y), Wrap(e.z - s.z));
            t.distance = (e - s).magnitude;
            return f => { tr.eulerAngles = s + (e - s) * f; return null; };
        });
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "scale", t =>
        {
            var tr = t.transform;
            Vector3 s = tr.localScale, e = t.Target("scale", s);
            t.distance = (e - s).magnitude;
            return f => { tr.localScale = s + (e - s) * f; return null; };
        });
    }

    public static void Stop(GameObject target)
    {
        foreach (var t in target.GetComponents<iTween>()) t.Stop();
    }

    void Stop()
    {
        stopped = true;
        Destroy(this);
    }

    static void Launch(GameObject target, Hashtable args, string kind, Func<iTween, Func<float, object>> setup)
    {
        var clean = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry d in args)
            clean[d.Key.ToString()] = d.Value is int || d.Value is double ? Convert.ToSingle(d.Value) : d.Value;
        // a new tween of the same kind replaces the running one
        foreach (var old in target.GetComponents<iTween>())
            if (old.kind == kind && !old.stopped) old.Stop();
        var t = target.AddComponent<iTween>();
        t.kind = kind;
        t.args = clean;
        t.setup = setup;
        // Only time, speed, easetype, the end values and the onupdate/oncomplete keys with their
        // targets are read; iTween's delay, looptype, islocal and onstart are ignored.
        t.time = clean.Contains("time") ? (float)clean["time"] : 1f;
        object e = clean["easetype"];
        t.ease = e == null ? EaseType.easeOutExpo : e is EaseType et ? et : (EaseType)Enum.Parse(typeof(EaseType), e.ToString());
    }

    static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }

    // The end value under key, with x/y/z overriding single axes.
    Vector3 Target(string key, Vector3 current)
    {
        Vector3 e = args[key] is Vector3 v ? v : current;
        if (args.Contains("x")) e.x = (float)args["x"];
        if (args.Contains("y")) e.y = (float)args["y"];
        if (args.Contains("z")) e.z = (float)args["z"];
        return e;
    }

    // Start values are read on the first frame; "speed" (units a second) turns the distance into the time.
    void Update()
    {
        if (stopped) return;
        if (apply == null)
        {
            apply = setup(this);
            if (args.Contains("speed")) time = distance / (float)args["speed"];
            return;
        }
        running += Time.deltaTime;
        if (running < time)
        {
            float p = running / time;
            Send("onupdate", apply(ease == EaseType.linear ? p : 1 - (float)Math.Pow(2, -10 * p)));
            return;
        }
        Send("onupdate", apply(1f));
        Stop();
        Send("oncomplete", null);
    }

    void Send(string key, object value)
    {
        if (!(args[key] is string method)) return;
        var go = args[key + "target"] as GameObject;
        if (go == null) go = gameObject;
        if (value == null) go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }
}
