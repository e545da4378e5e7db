// Stand-in for the Unity engine: Transform and RectTransform hierarchy with local/world TRS.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        // The hierarchy node; a Transform replaced by a RectTransform shares it, so both stay usable.
        internal sealed class Node
        {
            public Transform owner;
            public GameObject go;
            public Node parent;
            public readonly List<Node> children = new List<Node>();
            public Vector3 lp;
            public Quaternion lr = Quaternion.identity;
            public Vector3 ls = Vector3.one;
        }
        internal Node n;

        internal Transform() { }

        public Transform parent
        {
            get => n.parent?.owner;
            set => SetParent(value, true);
        }
        public int childCount => n.children.Count;
        public Transform GetChild(int index) => n.children[index].owner;
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < n.children.Count; i++) yield return n.children[i].owner;
        }

        List<Node> Siblings() => n.parent?.children;
        public int GetSiblingIndex()
        {
            var s = Siblings();
            return s != null ? s.IndexOf(n) : Engine.RootIndex(gameObject);
        }
        public void SetSiblingIndex(int index)
        {
            var s = Siblings();
            // Root objects are left unmoved here, unlike Unity, which reorders them among the
            // scene's roots.
            if (s == null) return;
            s.Remove(n);
            s.Insert(Mathf.Clamp(index, 0, s.Count), n);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            Node cur = n;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Node hit = null;
                foreach (var c in cur.children) if (c.go.name == part) { hit = c; break; }
                if (hit == null) return null;
                cur = hit;
            }
            return cur.owner;
        }

        internal bool IsChildOf(Transform p)
        {
            for (var x = n; x != null; x = x.parent) if (x == p.n) return true;
            return false;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent of a transform to itself or one of its children."); return; }
            if ((p == null ? null : p.n) == n.parent) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = gameObject.activeInHierarchy;
            Engine.Detach(this);
            n.parent = p?.n;
            if (p != null) p.n.children.Add(n);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                n.ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            // A bare object placed under a UI object becomes a UI object, as one created there would be.
            if (p is RectTransform && !(n.owner is RectTransform) && gameObject.comps.Count == 1) Engine.MakeRect(gameObject);
            bool now = gameObject.activeInHierarchy;
            if (was != now) Engine.ActiveChanged(gameObject, now);
        }
        static float Div(float a, float b) => Math.Abs(b) < 1e-9f ? a : a / b;

        public Vector3 localPosition { get => n.lp; set => n.lp = value; }
        public Quaternion localRotation { get => n.lr; set => n.lr = value; }
        public Vector3 localScale { get => n.ls; set => n.ls = value; }
        public Vector3 localEulerAngles { get => n.lr.eulerAngles; set => n.lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => n.parent == null ? n.lp : n.parent.owner.TransformPoint(n.lp);
            set => n.lp = n.parent == null ? value : n.parent.owner.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => n.parent == null ? n.lr : n.parent.owner.rotation * n.lr;
            set => n.lr = n.parent == null ? value : Quaternion.Inverse(n.parent.owner.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => n.parent == null ? n.ls : Vector3.Scale(n.parent.owner.lossyScale, n.ls);

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var x = n; x != null; x = x.parent) p = x.lr * Vector3.Scale(x.ls, p) + x.lp;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (n.parent != null) p = n.parent.owner.InverseTransformPoint(p);
            p = Quaternion.Inverse(n.lr) * (p - n.lp);
            return new Vector3(Div(p.x, n.ls.x), Div(p.y, n.ls.y), Div(p.z, n.ls.z));
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : rotation * translation;
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) n.lr = n.lr * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) n.lr = n.lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition
        {
            // This is just localPosition's x and y, with the anchors ignored, unlike Unity, which
            // measures it from the anchor reference point.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        /// <summary>
        /// Built from sizeDelta and pivot alone, unlike Unity, where anchors that are spread apart
        /// also add a share of the parent's size.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// Empty here, unlike Unity, which recalculates the rect transform data at once.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
