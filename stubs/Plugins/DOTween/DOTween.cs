// Stand-in for DOTween (DG.Tweening): tweens advanced each frame by a hidden driver object, eased, with callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Has only three of DOTween's many eases. A tween that is not given one uses OutQuad, which is
    /// also DOTween's default.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutCubic }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        public object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true;
        internal TweenCallback onUpdate, onComplete;
        internal Func<Action<float>> setup;
        Action<float> apply;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Goto(duration); return; }
            active = false;
            DOTween.tweens.Remove(this);
        }

        internal void Step(float dt)
        {
            if (!active) return;
            if (target is UnityEngine.Object o && o == null) { Kill(); return; }
            Goto(elapsed + dt);
        }

        // Start values are read on the first step; at the end OnComplete runs and the tween is killed.
        void Goto(float t)
        {
            if (apply == null) apply = setup();
            elapsed = Math.Min(t, duration);
            float f = duration > 0 ? elapsed / duration : 1;
            apply(ease == Ease.Linear ? f : ease == Ease.OutCubic ? 1 - (1 - f) * (1 - f) * (1 - f) : 1 - (1 - f) * (1 - f));
            onUpdate?.Invoke();
            if (elapsed < duration || !active) return;
            active = false;
            DOTween.tweens.Remove(this);
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween { }

    namespace Core
    {
        // The hidden driver: a DontDestroyOnLoad object made on first use, made again once destroyed (as EngineHost.Reset does).
        public class DOTweenComponent : MonoBehaviour
        {
            void Update() { DOTween.Step(Time.deltaTime); }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static Core.DOTweenComponent driver;

        internal static void Step(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                try { t.Step(dt); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static Tweener Make<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            if (driver == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<Core.DOTweenComponent>();
            }
            var t = new Tweener { target = target, duration = duration };
            t.setup = () => { T s = get(); return f => set(lerp(s, end, f)); };
            tweens.Add(t);
            return t;
        }

        /// <summary>
        /// Matches only by reference to the tween's target, whereas DOTween.Kill also matches ids
        /// set with SetId. The count returned covers only tweens that were still active.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static readonly Func<float, float, float, float> F = (a, b, t) => a + (b - a) * t;
        static readonly Func<Vector2, Vector2, float, Vector2> V2 = (a, b, t) => a + (b - a) * t;
        static readonly Func<Vector3, Vector3, float, Vector3> V3 = (a, b, t) => a + (b - a) * t;
        static readonly Func<Color, Color, float, Color> C = (a, b, t) => a + (b - a) * t;

        static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }
        static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, V3);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Fast turns each axis the shorter way round; FastBeyond360 goes to the given angles as they are.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, mode == RotateMode.FastBeyond360 ? V3
                : (a, b, t) => a + new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) * t);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = new Vector2(Snap(v.x, snapping), Snap(v.y, snapping)), endValue, duration, V2);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Snap(v, snapping)), endValue, duration, F);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.Make(target, () => target.color, v => target.color = v, endValue, duration, C);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
