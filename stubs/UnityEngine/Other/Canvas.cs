// Stand-in for the Unity engine: Canvas, CanvasRenderer, RectTransformUtility.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1;

        public float GetAlpha() => alpha;
        public void SetAlpha(float alpha) => this.alpha = alpha;
    }

    public static class RectTransformUtility
    {
        // The rect (sizeDelta around the pivot, scaled) is projected to the screen through cam; with no
        // camera, world positions are screen pixels as on an overlay canvas.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var r = rect.rect;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                var world = rect.TransformPoint(new Vector3(i % 2 == 0 ? r.xMin : r.xMax, i < 2 ? r.yMin : r.yMax, 0));
                Vector2 s = cam == null ? world : cam.WorldToScreenPoint(world);
                minX = Math.Min(minX, s.x); maxX = Math.Max(maxX, s.x);
                minY = Math.Min(minY, s.y); maxY = Math.Max(maxY, s.y);
            }
            return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
        }
    }
}
