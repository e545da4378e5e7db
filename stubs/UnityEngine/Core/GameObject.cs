// Stand-in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> comps = new List<Component>();
        internal bool m_Active = true;
        internal bool isTemplate;
        internal bool dontDestroy;

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isTemplate = Engine.buildingTemplate;
            bool rect = components != null && Array.Exists(components, t => t == typeof(RectTransform));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Transform.n = new Transform.Node { owner = m_Transform, go = this };
            comps.Add(m_Transform);
            if (!isTemplate) Engine.objects.Add(this);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// This stub accepts any string as a tag, while Unity rejects a tag that is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// This stub stores any int as the layer, while Unity requires a layer from 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => m_Active;
        public bool activeInHierarchy
        {
            get
            {
                for (var n = m_Transform.n; n != null; n = n.parent) if (!n.go.m_Active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in comps) if (!IsNull(c) && c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var a = Collect<T>(m_Transform.n, includeInactive, true);
            return a.Count > 0 ? a[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(m_Transform.n, includeInactive, false).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var n = m_Transform.n; n != null; n = n.parent)
                if (n.go.activeInHierarchy)
                    foreach (var c in n.go.comps) if (!IsNull(c) && c is T t) return t;
            return default(T);
        }

        static List<T> Collect<T>(Transform.Node n, bool inactive, bool first)
        {
            var l = new List<T>();
            Walk(n, inactive, first, l);
            return l;
        }
        static bool Walk<T>(Transform.Node n, bool inactive, bool first, List<T> l)
        {
            if (!inactive && !n.go.activeInHierarchy) return false;
            foreach (var c in n.go.comps)
                if (!IsNull(c) && c is T t) { l.Add(t); if (first) return true; }
            foreach (var ch in n.children.ToArray()) if (Walk(ch, inactive, first, l) && first) return true;
            return false;
        }

        // Calls the named method (private too, with no or one argument) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, false, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(methodName, value, true, options);
        /// <summary>
        /// Unity sends no messages to inactive objects, but this stub invokes the method whether or
        /// not the object is active in the hierarchy.
        /// </summary>
        void Send(string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in comps.ToArray())
            {
                if (!(c is MonoBehaviour mb) || IsNull(mb)) continue;
                for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var mi = Array.Find(t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                        m => m.Name == name && (m.GetParameters().Length == 0 || (m.GetParameters().Length == 1 && hasValue && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))));
                    if (mi == null) continue;
                    any = true;
                    try { mi.Invoke(mb, mi.GetParameters().Length == 0 ? null : new[] { value }); }
                    catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    break;
                }
            }
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string p = name.TrimStart('/');
                int i = p.IndexOf('/');
                string rootName = i < 0 ? p : p.Substring(0, i);
                foreach (var go in Engine.objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && go.name == rootName && go.m_Active)
                    {
                        if (i < 0) return go;
                        var t = go.transform.Find(p.Substring(i + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined simply gives null in this stub, unlike Unity, which throws
            // for an undefined tag.
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string v) { if (m_GameObject != null) m_GameObject.name = v; else base.SetName(v); }
        /// <summary>
        /// This is a plain string comparison here; Unity reports an error when the tag is not
        /// defined.
        /// </summary>
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);
    }
}
