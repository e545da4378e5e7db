/*
 * Slides the logo's anchored position along x and fades its image in.
 */
using LordeTra;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// logo控制
/// </summary>
public class CarLogo:MonoBehaviour
{
    public RectTransform rt;
    public Image sr;
    private  Vector2 targetPos;
    
    /// <summary>
    /// 需要方向，去动画
    /// </summary>
    /// <param name="distance"></param>
    /// <param name="time"></param>
    public void PlayAnim(float distance,float time,float dir)
    {
        // The target is measured from (0, 0), not from the current position: distance 200 and dir
        // -1 give (-200, 0).
        targetPos = Vector2.zero;
        targetPos.x += distance*dir;
        iTween.ValueTo(gameObject,iTween.Hash("from",rt.anchoredPosition,"to",targetPos,"time",time,"easeType",iTween.EaseType.easeOutExpo,"onupdatetarget",gameObject,"onupdate","TweenValue"));
        sr.CrossFadeAlpha(1,1.0f,true);
    }
    private void TweenValue(Vector2 position)
    {
        // iTween calls this by name on each update with the interpolated position.
        rt.anchoredPosition = position;
    }

    public void SetAlpahZero()
    {
        sr.canvasRenderer.SetAlpha(0);
    }
}
