// Stand-in for the Unity engine: the player loop (messages, coroutines, destruction) and the host-side entry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static bool buildingTemplate, suppressWake;
        internal static int frame;

        // ---- messages ----
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        static Messages Msgs(Type t)
        {
            lock (cache)
            {
                if (cache.TryGetValue(t, out var m)) return m;
                m = new Messages();
                foreach (var f in typeof(Messages).GetFields()) f.SetValue(m, Find(t, f.Name));
                return cache[t] = m;
            }
        }
        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) return mi;
            }
            return null;
        }
        static object Call(MonoBehaviour mb, Func<Messages, MethodInfo> pick)
        {
            var mi = pick(Msgs(mb.GetType()));
            if (mi == null) return null;
            try { return mi.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.m_GameObject != null && !mb.m_GameObject.isTemplate;

        static void Wake(MonoBehaviour mb)
        {
            if (!Live(mb) || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, m => m.Awake); }
            if (mb.m_Enabled && !mb.onEnabled && Live(mb) && mb.m_GameObject.activeInHierarchy) { mb.onEnabled = true; Call(mb, m => m.OnEnable); }
        }
        static void Sleep(MonoBehaviour mb, bool stopRoutines)
        {
            if (mb.onEnabled) { mb.onEnabled = false; Call(mb, m => m.OnDisable); }
            if (stopRoutines) StopCoroutines(mb, c => true);
        }

        internal static void ActiveChanged(GameObject go, bool now)
        {
            if (go.isTemplate || suppressWake) return;
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb) { if (now) Wake(mb); else Sleep(mb, true); }
            foreach (var ch in go.m_Transform.n.children.ToArray())
                if (ch.go.m_Active) ActiveChanged(ch.go, now);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!Live(mb) || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Wake(mb); else Sleep(mb, false);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go)) throw new NullReferenceException();
            if (type == typeof(Transform)) return go.m_Transform;
            if (type == typeof(RectTransform)) return MakeRect(go);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            return AddRaw(go, type);
        }

        // Adds without looking at RequireComponent (copies and prefab elements bring their own).
        internal static Component AddRaw(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.comps.Add(c);
            if (c is MonoBehaviour mb && !go.isTemplate)
            {
                behaviours.Add(mb);
                if (!suppressWake) Wake(mb);
            }
            return c;
        }

        internal static RectTransform MakeRect(GameObject go)
        {
            if (go.m_Transform is RectTransform r) return r;
            var rt = new RectTransform { m_GameObject = go, n = go.m_Transform.n };
            rt.n.owner = rt;
            go.comps[go.comps.IndexOf(go.m_Transform)] = rt;
            go.m_Transform = rt;
            return rt;
        }

        // ---- roots ----
        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (var o in objects) { if (o == (object)go) return i; if (o.m_Transform.n.parent == null) i++; }
            return -1;
        }
        internal static void Detach(Transform t)
        {
            if (t.n.parent != null) t.n.parent.children.Remove(t.n);
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object o, float delay)
        {
            lock (destroyQueue) destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            if (o is GameObject go)
            {
                if (!go.isTemplate && go.activeInHierarchy) Disable(go);
                DestroyTree(go);
                Detach(go.m_Transform);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) { Sleep(mb, true); if (mb.awoken) Call(mb, m => m.OnDestroy); behaviours.Remove(mb); }
                c.m_GameObject?.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }
        static void Disable(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour mb) Sleep(mb, true);
            foreach (var ch in go.m_Transform.n.children.ToArray()) if (ch.go.m_Active) Disable(ch.go);
        }
        static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, x => true);
                    if (mb.awoken && !go.isTemplate) Call(mb, m => m.OnDestroy);
                    behaviours.Remove(mb);
                }
            foreach (var ch in go.m_Transform.n.children.ToArray()) DestroyTree(ch.go);
            foreach (var c in go.comps) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        static void RunDestroyQueue()
        {
            List<Object> due = new List<Object>();
            lock (destroyQueue)
                for (int i = 0; i < destroyQueue.Count; i++)
                    if (destroyQueue[i].Value <= Time.time) { due.Add(destroyQueue[i].Key); destroyQueue.RemoveAt(i--); }
            foreach (var o in due) DestroyNow(o);
        }

        // ---- finding ----
        internal static List<Object> FindAll(Type t)
        {
            var l = new List<Object>();
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) l.Add(go);
                foreach (var c in go.comps) if (!c.destroyed && t.IsInstanceOfType(c)) l.Add(c);
            }
            return l;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Live(mb) || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == (object)mb && which(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            coroutines.Remove(c);
            foreach (var w in coroutines.ToArray())
                if (w.wait == c && !w.done) Step(w);
        }

        static void Step(Coroutine c)
        {
            c.steppedFrame = frame;
            c.wait = null;
            while (!c.done)
            {
                if (!Live(c.owner) || !c.owner.m_GameObject.activeInHierarchy) { Finish(c); return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (cur is Coroutine sub && sub.done) continue;
                c.wait = cur;
                if (cur is WaitForSeconds ws) c.until = Time.time + ws.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.steppedFrame >= frame) return false;
            switch (c.wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= c.until;
                case WaitForEndOfFrame _: return false;
                case AsyncOperation op: return op.isDone;
                case Coroutine sub: return sub.done;
                default: return true;
            }
        }

        // ---- the frame ----
        internal static void Frame(float dt)
        {
            frame++;
            Time.Advance(dt);
            SceneManagement.SceneManager.ApplyPending();

            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Call(mb, m => m.Start) is IEnumerator e) StartCoroutine(mb, e);
                }
            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.started && mb.isActiveAndEnabled) Call(mb, m => m.Update);
            // Animation advances here before the coroutine step below; in Unity, coroutines
            // waiting on null or on seconds resume after Update and before the internal animation
            // update.
            Animator.Step(dt);
            foreach (var c in coroutines.ToArray())
                if (!c.done && !(c.wait is WaitForEndOfFrame) && Ready(c)) Step(c);
            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.started && mb.isActiveAndEnabled) Call(mb, m => m.LateUpdate);
            // With no rendering step, these resume right after LateUpdate; Unity resumes them only
            // after the frame has been rendered.
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame) Step(c);
            // Queued destruction runs after the end-of-frame coroutines here; Unity finishes it
            // after the update loop and before rendering, so before those coroutines resume.
            RunDestroyQueue();
            // Only OnApplicationQuit is sent, once; frames keep running afterwards, and the
            // OnDisable and OnDestroy calls Unity makes while tearing down on quit do not follow.
            if (Application.quitRequested && !quitSent)
            {
                quitSent = true;
                foreach (var mb in behaviours.ToArray()) if (Live(mb)) Call(mb, m => m.OnApplicationQuit);
            }
        }
        static bool quitSent;

        internal static void Reset()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.m_Transform.n.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); coroutines.Clear();
            lock (destroyQueue) destroyQueue.Clear();
            frame = 0; quitSent = false; buildingTemplate = suppressWake = false;
        }
    }

    // ==== HOST-SIDE ENTRY: not part of Unity's API; used only by the example host and the tests. ====
    public static class EngineHost
    {
        public static string DataPath { get => Application.s_DataPath; set => Application.s_DataPath = value; }
        public static void Frame(float deltaTime) => Engine.Frame(deltaTime);
        public static void RegisterScene(string name, Action build) => SceneManagement.SceneManager.Register(name, build);
        public static void SetTouches(params Touch[] touches) => Input.s_Touches = touches ?? new Touch[0];
        public static void SetMouse(Vector3 position, bool leftButton) => Input.SetMouse(position, leftButton);
        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
        public static void Click(GameObject target) => EventSystems.ExecuteEvents.HostClick(target);
        public static bool QuitRequested => Application.quitRequested;
        public static void AddAnimationEvent(Animator animator, string state, float time, string method)
        {
            animator.events.Add(new KeyValuePair<string, KeyValuePair<float, string>>(state, new KeyValuePair<float, string>(time, method)));
            if (!Animator.withEvents.Contains(animator)) Animator.withEvents.Add(animator);
        }
        public static void Reset()
        {
            Engine.Reset();
            SceneManagement.SceneManager.Reset();
            Time.Reset(); Input.Reset(); Application.quitRequested = false;
            AssetBundle.ResetAll(); Resources.ResetCache(); PlayerPrefs.ResetCache(); Random.Reset();
            EventSystems.EventSystem.current = null;
        }
    }
}
