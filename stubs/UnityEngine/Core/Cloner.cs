// Stand-in for the Unity engine: Object.Instantiate (hierarchy copy with references remapped into the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.CloneAsset();

            var map = new Dictionary<object, object>(new RefEq());
            var pairs = new List<KeyValuePair<Component, Component>>();
            bool prevWake = Engine.suppressWake, prevTpl = Engine.buildingTemplate;
            Engine.suppressWake = true; Engine.buildingTemplate = false;
            GameObject clone;
            try
            {
                clone = CloneTree(src, map, pairs);
                clone.name = src.name + "(Clone)";
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
                var t = clone.transform;
                if (parent != null)
                {
                    if (worldPositionStays) { t.position = src.transform.position; t.rotation = src.transform.rotation; t.SetParent(parent, true); }
                    else { t.n.parent = parent.n; parent.n.children.Add(t.n); }
                }
            }
            finally { Engine.suppressWake = prevWake; Engine.buildingTemplate = prevTpl; }
            if (clone.activeInHierarchy) Engine.ActiveChanged(clone, true);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, m_Active = src.m_Active, hideFlags = src.hideFlags };
            map[src] = go;
            var st = src.m_Transform;
            if (st is RectTransform sr)
            {
                var r = Engine.MakeRect(go);
                r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.pivot = sr.pivot; r.sizeDelta = sr.sizeDelta;
            }
            var n = go.m_Transform.n;
            n.lp = st.n.lp; n.lr = st.n.lr; n.ls = st.n.ls;
            map[st] = go.m_Transform;
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var d = Engine.AddRaw(go, c.GetType());
                map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (var ch in src.m_Transform.n.children)
            {
                var cc = CloneTree(ch.go, map, pairs);
                cc.m_Transform.n.parent = n;
                n.children.Add(cc.m_Transform.n);
            }
            return go;
        }

        static bool StopAt(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        // Engine types keep all their state; other types keep what Unity serialises (public or [SerializeField]).
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            for (var t = src.GetType(); !StopAt(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map, depth));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
            return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            // Copied events come out empty in this stub, while Unity's Instantiate keeps their
            // serialized persistent listeners.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (v is Array a && a.Rank == 1)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(Copy(x, map, depth));
                return l;
            }
            if (!t.IsValueType && t.IsSerializable && depth < 8 && t.Assembly != typeof(object).Assembly && !(v is Delegate))
            {
                var c = FormatterServices.GetUninitializedObject(t);
                CopyAll(v, c, map, depth + 1);
                return c;
            }
            return v;
        }

        static void CopyAll(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    f.SetValue(dst, typeof(Delegate).IsAssignableFrom(f.FieldType) ? null : Copy(f.GetValue(src), map, depth));
        }
    }
}
