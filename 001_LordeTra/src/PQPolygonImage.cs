using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 这里采用获取顶点碰撞器和采样点做判断。
/// </summary>
[RequireComponent(typeof(PolygonCollider2D))]
public class PQPolygonImage : Image
{
    private PolygonCollider2D areaPolygon;
    private PolygonCollider2D Polygon
    {
        get
        {
            if (areaPolygon != null)
            {
                return areaPolygon;
            }

            areaPolygon = GetComponent<PolygonCollider2D>();
            return areaPolygon;
        }
    }

    /// <summary>
    /// A touch hits the image only inside the PolygonCollider2D outline, so touches on transparent
    /// corners of the rectangle pass through to what lies below. On an overlay canvas (no event
    /// camera) world units are screen pixels.
    /// </summary>
    public override bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return Polygon.OverlapPoint(eventCamera != null ? (Vector2)eventCamera.ScreenToWorldPoint(screenPoint) : screenPoint);
    }
}
