/*
 * Despite its name, this detects a single short tap: a press and release within 1 s and within 10
 * px on each axis. Such a tap opens carTagMgr's full screen and subscribes to clickMeEvent. A
 * later tap outside this RectTransform then closes full screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LordeTra.Phone;
using LordeTra;

public class PQDoubleClick : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
{

    private RectTransform rectTransform;

    private bool checkClick;

    /// <summary>
    /// Once any press happens, this holds the Time.time of the latest press.
    /// </summary>
    private float checkTime=0.142f;

    private Camera m_Camera;
    public CarTagMgr carTagMgr;

    private Vector2 prePos = new Vector2();
    // Use this for initialization
    void OnEnable()
    {
        rectTransform = GetComponent<RectTransform>();
        m_Camera = this.GetComponent<Image>().canvas.worldCamera;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        checkClick = true;
        checkTime = Time.time;
        prePos = eventData.position;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (checkClick)
        {
            Vector2 offset = eventData.position - prePos;
            // For example, a press at (100,100) released at (108,95) 0.3 s later counts as a tap,
            // while a 12 px move or a hold of 1 s or more does not.
            if ((Time.time - checkTime) < 1 && Mathf.Abs(offset.x) <= 10 && Mathf.Abs(offset.y) <= 10)
            {
                if (carTagMgr && !CarTagMgr.isfullscreen)
                {
                    // Subscribes only when opening full screen, and unsubscribes on an outside tap
                    // unless full screen stays open.
                    TouchClickedMeHandler.clickMeEvent += this.HandleClickMeEvent;
                    carTagMgr.FullScreen();
                }
            }
        }
        checkClick = false;
    }
    /// <summary>
    /// Taps inside this rect, tested against carTagCarmara, are ignored. An outside tap always
    /// removes the handler first, so at most one subscription is left afterwards.
    /// </summary>
    private void HandleClickMeEvent(Vector2 pos)
    {
        if (carTagMgr && 
            !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, pos, carTagMgr.carTagCarmara))
        {
            //退出详情显示
            TouchClickedMeHandler.clickMeEvent -= this.HandleClickMeEvent;
            // Exit is skipped while the quit countdown plays; the handler then stays for a later tap.
            if (CarTagMgr.isfullscreen && carTagMgr.hasCarEffect && !carTagMgr.carAnimationPlayed)
            {
                carTagMgr.ExitFullScreen();
            }
            else if (CarTagMgr.isfullscreen)
            {
                TouchClickedMeHandler.clickMeEvent += this.HandleClickMeEvent;
            }
        }
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added has no effect, so this runs whether or not full
        // screen was opened.
        TouchClickedMeHandler.clickMeEvent -= this.HandleClickMeEvent;
    }
}
