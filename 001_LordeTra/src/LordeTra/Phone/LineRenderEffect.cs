/*
 * Draws a chain of cubic Bézier curves through a LineRenderer and animates a _MoveTime value on
 * its material. InitPhase must run first to cache the components and pick a random speed. After
 * that, each UpdateLineRender call rebuilds the vertices from controlPoints and advances
 * _MoveTime. When _MoveTime passes 1 it wraps to 0, and the RectTransform gets a short random
 * scale pulse before returning to its baseline scale.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace LordeTra.Phone
{
    public class LineRenderEffect : MonoBehaviour
    {
        LineRenderer lineRenderer;
        /// <summary>
        /// Number of vertices generated per curve.
        /// </summary>
        private const int SEGMENT_COUNT = 50;
        public int cursorCount = 1;
        [HideInInspector] public RawImage image;
        [HideInInspector] public RectTransform rectTransform;
        /// <summary>
        /// Neighbouring curves share an endpoint: curve j uses points 3j to 3j+3, so n curves need
        /// 3n+1 points.
        /// </summary>
        public Vector3[] controlPoints;
        private int curveCount;
        private int layerOrder;

        float moveSpeed = 1f;
        /// <summary>
        /// -1 means unset. The first TweenScale call records its target as the baseline that
        /// TweenOrgin returns to.
        /// </summary>
        float orginScale = -1f;
        
        float curTime;

        public void InitPhase()
        {
            lineRenderer = GetComponent<LineRenderer>();
            rectTransform = GetComponent<RectTransform>();
            image = GetComponent<RawImage>();
            lineRenderer.sortingLayerID = layerOrder;
            moveSpeed = Random.Range(0.3f, 0.5f);
        }

        public void SetColor(Color color)
        {
            if (lineRenderer)
            {
                lineRenderer.SetColors(color, color);
            }
        }

        public void SetWidth(float width)
        {
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;
        }

        /// <summary>
        /// Only the first call sets the baseline. Later calls, including the pulses from
        /// UpdateCursor, leave it unchanged.
        /// </summary>
        public void TweenScale(float scale, float t, bool needBack = false)
        {
            if(orginScale < 0)
            {
                orginScale = scale;
            }
            var tween = rectTransform.DOScale(scale, t);
            if (needBack)
            {
                tween.OnComplete(TweenOrgin);
            }
        }


        void TweenOrgin()
        {
            rectTransform.DOScale(orginScale, .2f);
        }

        void TweenPos()
        {

        }

        public void UpdateLineRender()
        {
            // For example, 7 points give 7/3 = 2 curves, using indices 0–3 and 3–6. The array must
            // hold 3n+1 points for n curves.
            curveCount = controlPoints.Length / 3;
            DrawCurve();
        }

        void DrawCurve()
        {
            for (int j = 0; j < curveCount; j++)
            {
                for (int i = 1; i <= SEGMENT_COUNT; i++)
                {
                    // t runs from 0.02 to 1, so p0 of each curve is never emitted. Each curve adds
                    // 50 vertices, and the vertex count grows as it goes; two curves end at 100
                    // vertices.
                    float t = i / (float)SEGMENT_COUNT;
                    int nodeIndex = j * 3;
                    Vector3 pixel = CalculateCubicBezierPoint(t, controlPoints[nodeIndex], controlPoints[nodeIndex + 1], controlPoints[nodeIndex + 2], controlPoints[nodeIndex + 3]);
                    lineRenderer.SetVertexCount(((j * SEGMENT_COUNT) + i));
                    lineRenderer.SetPosition((j * SEGMENT_COUNT) + (i - 1), pixel);
                }
            }

            UpdateCursor();
        }

        void UpdateCursor()
        {
            // curTime grows by 0.3–0.5 per second, so it wraps about every 2 to 3.3 seconds. The
            // pulse adds 0.01–0.05 to the baseline over 0.1 s, then TweenOrgin restores it over
            // 0.2 s.
            if(curTime > 1)
            {
                curTime = 0;
                float sc = Random.Range(0.01f, 0.05f);
                TweenScale(orginScale + sc, 0.1f, true);
                moveSpeed = Random.Range(0.3f, 0.5f);
            }
            lineRenderer.material.SetFloat("_MoveTime", curTime);
            curTime += Time.deltaTime * moveSpeed;
        }

        /// <summary>
        /// Bernstein form (1-t)³p0 + 3(1-t)²t·p1 + 3(1-t)t²·p2 + t³p3. At t = 0.5 the weights are
        /// 0.125, 0.375, 0.375 and 0.125.
        /// </summary>
        Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }

    }
}
