// Stand-in for the Unity engine: Object (null semantics, Instantiate, Destroy) and ScriptableObject.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { DontSave = 52 }

    public class Object
    {
        static int nextId;
        internal readonly int id = System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string m_Name = "";

        public HideFlags hideFlags { get; set; }
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string v) { m_Name = v ?? ""; }

        internal static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o == null ? IsNull(this) : o is Object other && this == other;
        public override int GetHashCode() => id;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        // Copy of a non-hierarchy asset (Material, Texture...): fields are copied as they are.
        internal virtual Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            typeof(Object).GetField("id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, System.Threading.Interlocked.Increment(ref nextId));
            return c;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.dontDestroy = true;
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Engine.FindAll(typeof(T))) return (T)o;
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here, so no Awake or OnEnable is called on the new instance,
        /// unlike Unity, which calls both when it creates a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
