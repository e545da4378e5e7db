// Stand-in for TouchScript gestures: tap, flick and transform recognised from the pointers that start over the gesture's object.
using System;
using System.Collections.Generic;
using TouchScript.Core;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript.Gestures
{
    public abstract class Gesture : MonoBehaviour
    {
        static readonly List<Gesture> all = new List<Gesture>();
        protected readonly List<Pointer> pointers = new List<Pointer>();

        protected static float Cm => TouchManagerInstance.Instance.DotsPerCentimeter;

        protected virtual void OnEnable()
        {
            if (!all.Contains(this)) all.Add(this);
            _ = TouchManagerInstance.Instance;
        }

        protected virtual void OnDisable()
        {
            all.Remove(this);
            pointers.Clear();
        }

        // Screen point over this object: its RectTransform under its canvas camera, or anywhere without one.
        protected bool Hit(Vector2 position)
        {
            var rt = transform as RectTransform;
            if (rt == null) return true;
            var canvas = GetComponentInParent<Canvas>();
            return RectTransformUtility.RectangleContainsScreenPoint(rt, position, canvas != null ? canvas.worldCamera : null);
        }

        /// <summary>
        /// Every enabled gesture whose object lies under a press gets that pointer, with no
        /// exclusivity; in TouchScript a gesture that is recognised makes the others sharing its
        /// pointers fail unless they are friendly.
        /// </summary>
        internal static void Dispatch(List<Pointer> pressed, List<Pointer> updated, List<Pointer> released, List<Pointer> cancelled)
        {
            all.RemoveAll(g => g == null);
            foreach (var g in all.ToArray())
            {
                if (!g.enabled || !g.gameObject.activeInHierarchy) continue;
                foreach (var p in pressed) if (g.Hit(p.Position)) { g.pointers.Add(p); g.Pressed(p); }
                foreach (var p in updated) if (g.pointers.Contains(p)) g.Updated(p);
                foreach (var p in released) if (g.pointers.Remove(p)) g.Released(p);
                foreach (var p in cancelled) if (g.pointers.Remove(p)) g.Cancelled(p);
            }
        }

        protected virtual void Pressed(Pointer p) { }
        protected virtual void Updated(Pointer p) { }
        protected virtual void Released(Pointer p) { }
        protected virtual void Cancelled(Pointer p) { }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;
        /// <summary>
        /// TouchScript's TapGesture defaults both limits to infinity; these stub defaults of 0.5 s
        /// and 0.5 cm make a slow or moved press fail.
        /// </summary>
        public float TimeLimit = 0.5f;
        public float DistanceLimit = 0.5f;

        float startTime;
        Vector2 startPos;
        bool failed;

        protected override void Pressed(Pointer p)
        {
            if (pointers.Count > 1) return;
            startTime = Time.time;
            startPos = p.Position;
            failed = false;
        }

        protected override void Updated(Pointer p)
        {
            if ((p.Position - startPos).magnitude > DistanceLimit * Cm) failed = true;
        }

        protected override void Released(Pointer p)
        {
            if (pointers.Count == 0 && !failed && Time.time - startTime <= TimeLimit && Hit(p.Position)) Tapped?.Invoke(this, EventArgs.Empty);
        }

        protected override void Cancelled(Pointer p) { failed = true; }
    }

    public class FlickGesture : Gesture
    {
        public event EventHandler<EventArgs> Flicked;
        public float FlickTime = 0.1f;
        public float MinDistance = 1f;

        readonly List<KeyValuePair<float, Vector2>> track = new List<KeyValuePair<float, Vector2>>();
        /// <summary>
        /// Only the first pointer is tracked here; TouchScript's FlickGesture follows the centre of
        /// all its pointers.
        /// </summary>
        Pointer primary;

        protected override void Pressed(Pointer p)
        {
            if (primary != null) return;
            primary = p;
            track.Clear();
            track.Add(new KeyValuePair<float, Vector2>(Time.time, p.Position));
        }

        protected override void Updated(Pointer p)
        {
            if (p == primary) track.Add(new KeyValuePair<float, Vector2>(Time.time, p.Position));
        }

        protected override void Released(Pointer p)
        {
            if (p != primary) return;
            primary = null;
            float now = Time.time;
            // Where the pointer was FlickTime ago (or at the press, if later), measured to the release point.
            var from = track[0];
            foreach (var s in track) if (s.Key <= now - FlickTime) from = s;
            if ((p.Position - from.Value).magnitude >= MinDistance * Cm) Flicked?.Invoke(this, EventArgs.Empty);
        }

        protected override void Cancelled(Pointer p) { if (p == primary) primary = null; }

        protected override void OnDisable()
        {
            base.OnDisable();
            primary = null;
        }
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    // Drag: once the pointers' centre has moved past the threshold it follows them, standing in for the Transformer the cards carry.
    public class TransformGesture : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted;
        public float ScreenTransformThreshold = 0.1f;

        bool transforming;
        Vector2 pending;

        /// <summary>
        /// Only translation happens here; TouchScript's TransformGesture also rotates and scales
        /// with two or more pointers.
        /// </summary>
        protected override void Updated(Pointer p)
        {
            Vector2 d = (p.Position - p.PreviousPosition) / pointers.Count;
            if (!transforming)
            {
                pending += d;
                if (pending.magnitude < ScreenTransformThreshold * Cm) return;
                transforming = true;
                d = pending;
                TransformStarted?.Invoke(this, EventArgs.Empty);
            }
            transform.position += ToWorld(p.Position) - ToWorld(p.Position - d);
        }

        // Screen point to world at this object's depth: through the canvas camera (none: screen pixels, as on an overlay canvas), or Camera.main without a RectTransform.
        Vector3 ToWorld(Vector2 screen)
        {
            Camera cam = Camera.main;
            if (transform is RectTransform)
            {
                var canvas = GetComponentInParent<Canvas>();
                cam = canvas != null ? canvas.worldCamera : null;
            }
            if (cam == null) return new Vector3(screen.x, screen.y, transform.position.z);
            return cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, cam.WorldToScreenPoint(transform.position).z));
        }

        protected override void Released(Pointer p) { if (pointers.Count == 0) End(); }
        protected override void Cancelled(Pointer p) { if (pointers.Count == 0) End(); }

        protected override void OnDisable()
        {
            base.OnDisable();
            End();
        }

        void End()
        {
            pending = Vector2.zero;
            transforming = false;
        }
    }
}
