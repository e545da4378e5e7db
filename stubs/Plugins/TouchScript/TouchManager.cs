// Stand-in for TouchScript: a manager that turns UnityEngine.Input touches (and the held mouse) into pointer events each frame.
using System;
using System.Collections.Generic;
using TouchScript.Core;
using TouchScript.Gestures;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript
{
    public sealed class TouchManager : MonoBehaviour
    {
        public static TouchManagerInstance Instance => TouchManagerInstance.Instance;
    }

    public class PointerEventArgs : EventArgs
    {
        public IList<Pointer> Pointers { get; private set; }
        public PointerEventArgs(IList<Pointer> pointers) { Pointers = pointers; }
    }
}

namespace TouchScript.Pointers
{
    public class Pointer
    {
        public enum PointerType { Touch, Mouse }

        public int Id { get; private set; }
        public PointerType Type { get; private set; }
        public Vector2 Position { get; private set; }
        public Vector2 PreviousPosition { get; private set; }

        internal Pointer(int id, PointerType type, Vector2 position) { Id = id; Type = type; Position = PreviousPosition = position; }
        internal bool MoveTo(Vector2 position)
        {
            PreviousPosition = Position;
            Position = position;
            return PreviousPosition != position;
        }
    }
}

namespace TouchScript.Core
{
    // Created on first access to Instance (hidden, DontDestroyOnLoad) unless the host added one to its scene.
    public class TouchManagerInstance : MonoBehaviour
    {
        static TouchManagerInstance instance;

        public static TouchManagerInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("TouchManager Instance");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<TouchManagerInstance>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Released pointers raise PointersRemoved here; TouchScript also has PointersPressed and
        /// PointersReleased events between adding and removing, which this stub lacks.
        /// </summary>
        public event EventHandler<PointerEventArgs> PointersAdded, PointersUpdated, PointersRemoved, PointersCancelled;

        public float DotsPerCentimeter { get; private set; }

        readonly Dictionary<int, Pointer> touches = new Dictionary<int, Pointer>();
        Pointer mouse;
        int nextId;

        void Awake()
        {
            if (instance == null) instance = this;
            UpdateResolution();
        }

        public void UpdateResolution()
        {
            float dpi = Screen.dpi > 0 ? Screen.dpi : 96f;
            DotsPerCentimeter = dpi / 2.54f;
        }

        void Update()
        {
            if (instance != this) return;
            List<Pointer> added = new List<Pointer>(), updated = new List<Pointer>(), released = new List<Pointer>(), cancelled = new List<Pointer>();
            var seen = new HashSet<int>();
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                seen.Add(t.fingerId);
                if (!touches.TryGetValue(t.fingerId, out Pointer p))
                {
                    touches[t.fingerId] = p = new Pointer(nextId++, Pointer.PointerType.Touch, t.position);
                    added.Add(p);
                }
                else if (p.MoveTo(t.position)) updated.Add(p);
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    touches.Remove(t.fingerId);
                    (t.phase == TouchPhase.Ended ? released : cancelled).Add(p);
                }
            }
            foreach (var id in new List<int>(touches.Keys))
                if (!seen.Contains(id)) { released.Add(touches[id]); touches.Remove(id); }

            // The mouse becomes a pointer only while the left button is held; TouchScript keeps a
            // mouse pointer while hovering too and reports presses separately.
            if (Input.GetMouseButton(0))
            {
                if (mouse == null) added.Add(mouse = new Pointer(nextId++, Pointer.PointerType.Mouse, Input.mousePosition));
                else if (mouse.MoveTo(Input.mousePosition)) updated.Add(mouse);
            }
            else if (mouse != null) { released.Add(mouse); mouse = null; }

            Raise(PointersAdded, added);
            Raise(PointersUpdated, updated);
            Raise(PointersRemoved, released);
            Raise(PointersCancelled, cancelled);
            Gesture.Dispatch(added, updated, released, cancelled);
        }

        void Raise(EventHandler<PointerEventArgs> handler, List<Pointer> pointers)
        {
            if (handler != null && pointers.Count > 0) handler(this, new PointerEventArgs(pointers));
        }
    }
}
