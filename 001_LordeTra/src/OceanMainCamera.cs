/*
 * A persistent controller, reachable through the static _instace that Awake sets. It polls device
 * status, watches the screen resolution, fades a sleep overlay in and out, and switches between
 * canvases. A coroutine started in Start reads the device status once a second in scenes 1 to 3
 * and shows a localised tip when the status is nonzero. Update checks the resolution every frame
 * and runs the overlay fade-out that SetScreenSplash requests. PushCanves and PopCanvas keep one
 * active canvas plus a history list, and they index allCanvas by CanvasType, so allCanvas must be
 * in the enum's order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class OceanMainCamera : MonoBehaviour
{
    /// <summary>
    /// The state of the overlay: Dark from the moment SplashDark is started, and Bright again once
    /// Update's fade-out finishes.
    /// </summary>
    enum SplashType
    {
        None,
        Bright,
        Dark,
    }
    /// <summary>
    /// Set in Awake, so the instance that awoke most recently is the one returned.
    /// </summary>
    private static OceanMainCamera oceanMain;
    [NonSerialized]
    public bool m_isShowSleepImage;
    public GameObject m_SleepImageObj;
    public Image m_SleepImage;
    public float m_Speed = 0.3f;
    public UnityHookMsg unityHookMsg;
    /// <summary>
    /// Static, so only the first instance to start is marked to survive scene loads. Later
    /// instances still replace oceanMain in Awake.
    /// </summary>
    public static bool is_Init = false;

    /// <summary>
    /// Each value also serves as an index into allCanvas.
    /// </summary>
    public enum CanvasType
    {
        BottonItemCanvas,
        CarTagCanvas,
        EffectCanvas
    }
    /// <summary>
    /// The canvases that were active before the current one, oldest first. The current type is
    /// never in this list, and each type appears in it at most once.
    /// </summary>
    List<CanvasType> preCanvasType = new List<CanvasType>();

    private bool showResolutionTip = false;
    private bool set4KRes = false;
    private bool resMapPointCheck = false;
    /// <summary>
    /// Made absolute in Start by putting the working directory in front of it.
    /// </summary>
    string diviceExsitPath = "/../flag";
    public bool hasWorkingDevice = true;
    SplashType splashType = SplashType.Bright;
    Coroutine splashFade;
    private CanvasType curCanvasType = CanvasType.BottonItemCanvas;
    private bool checkDeviceFlag = false;

    public float m_DarkWaitTime = 3f;
    public int m_DarkStage = 3;
    public Text cameraDeviceTextTip;
    public Canvas noticeCanvas;
    public RectTransform resoulutionTip;
    public Transform[] allCanvas;
    public static OceanMainCamera _instace
    {
        get
        {
            return oceanMain;
        }
    }
    void Awake()
    {
        oceanMain = this;
    }
    void Start()
    {
        // Runs once per instance, so the working directory is added to the path only once.
        diviceExsitPath = Environment.CurrentDirectory + diviceExsitPath;
        StartCoroutine(CheckCameraDeviceWorking());
        m_isShowSleepImage = false;
        splashType = SplashType.Bright;
        unityHookMsg.enabled = false;

        if (!is_Init)
        {
            DontDestroyOnLoad(this.gameObject);
            is_Init = true;
        }
    }

    public CarTagMgr carTagMgr;
    /// <summary>
    /// Each nonzero status is handled again on every poll. Status 1 leaves hasWorkingDevice true,
    /// and any other nonzero status clears it. A return to 0 hides the tip and resets the flag.
    /// </summary>
    IEnumerator CheckCameraDeviceWorking()
    {
        while (Application.isPlaying)
        {
            var id = LordeTra.SingletonClass<FrameStateMgr>._Instance.GetCurrentSceneId();
            if (id == 1 || id == 2 || id == 3)
            {

                // Retries after 0.2 s rather than 1 s until the input manager has its interface.
                if (LordeTra.SingletonClass<InputManager>._Instance.magictableInterface == null)
                {
                    yield return new WaitForSeconds(0.2f);
                    continue;
                }
                int re = LordeTra.SingletonClass<InputManager>._Instance.magictableInterface.GetDeviceStatus();
                if (re != 0)
                {
                    if (re == 1)
                    {
                        hasWorkingDevice = true;
                    }
                    else
                    {
                        hasWorkingDevice = false;
                    }
                    // On every nonzero poll, this ends the ripple for the recorded touch when one
                    // is recorded and Boot exists.
                    if (LordeTra.Phone.PhoneStateValue.spawnPosTouchId != LordeTra.Phone.PhoneStateValue.DEFUALTTOUCHID && LordeTra.Phone.Boot.me != null)
                    {
                        LordeTra.Phone.Boot.me.rippleEffect.onTouchUp(LordeTra.Phone.PhoneStateValue.spawnPosTouchId);
                    }

                    // The tip text is chosen and shown only once per fault. Switching from one
                    // nonzero code to another keeps the first text until the status goes back to
                    // 0.
                    if (!checkDeviceFlag)
                    {
                        checkDeviceFlag = true;
                        if (re == -3)
                        {
                            cameraDeviceTextTip.text = LordeTra.SingletonClass<LordeTra.PQLocalizationMgr>._Instance.GetText("请检查 触摸框 是否正确连接.");
                        }
                        else if (re == 1 ||
                             re == 2 ||
                             re == 3)
                        {
                            cameraDeviceTextTip.text = LordeTra.SingletonClass<LordeTra.PQLocalizationMgr>._Instance.GetText("请检查 光场传感器 是否正确连接.");
                        }
                        else
                        {
                            cameraDeviceTextTip.text = LordeTra.SingletonClass<LordeTra.PQLocalizationMgr>._Instance.GetText("智能检测服务已关闭,请重启软件.");
                        }
                        cameraDeviceTextTip.transform.parent.gameObject.SetActive(true);
                    }
                }
                else if (checkDeviceFlag)
                {
                    cameraDeviceTextTip.transform.parent.gameObject.SetActive(false);
                    hasWorkingDevice = true;
                    checkDeviceFlag = false;
                }
            }
            // Outside scenes 1 to 3 the loop still wakes once a second but does nothing.
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// The realtime at which the current resolution tip countdown began.
    /// </summary>
    float time;
    /// <summary>
    /// True while the fade-out that Update started is running.
    /// </summary>
    bool changing;
    // Update is called once per frame
    void Update()
    {

        CheckResolution();
        // Starts one fade-out per request, lasting the current alpha divided by m_Speed. For
        // example, alpha 1 with speed 0.3 takes about 3.33 s, and alpha 0.5 takes about 1.67 s, so
        // a partly dark overlay clears sooner.
        if (m_isShowSleepImage && !changing)
        {
            if (!m_SleepImageObj.activeSelf)
            {
                m_SleepImageObj.SetActive(true);
            }
            // Adds an Image if none is assigned, so the fade always has a target.
            if (m_SleepImage == null)
            {
                m_SleepImage = m_SleepImageObj.AddComponent<Image>();
            }
            var alpha = m_SleepImage.canvasRenderer.GetAlpha();
            m_SleepImage.CrossFadeAlpha(0, alpha / m_Speed, true);
            changing = true;
        }
        // Alpha at or below 0.01 ends the fade: the overlay is hidden and a new dark splash is
        // allowed again.
        if (changing && m_SleepImage.canvasRenderer.GetAlpha() <= 0.01)
        {
            m_SleepImageObj.SetActive(false);
            m_isShowSleepImage = false;
            changing = false;
            splashType = SplashType.Bright;
        }
    }

    /// <summary>
    /// Only 3840x2160 counts as the expected resolution. While it holds, HighResF runs once per
    /// entry and a pending tip is hidden. Any other size calls UpdateResolution once on leaving 4K
    /// and, unless IsHockeyShow is set, shows the tip after 3 s of realtime.
    /// </summary>
    void CheckResolution()
    {
        if (Screen.width == 3840 && Screen.height == 2160)
        {
            if (!set4KRes)
            {
                Debug.Log("ocean main first check");
                LordeTra.SingletonClass<FrameStateMgr>._Instance.HighResF();
                set4KRes = true;
            }
            if (!resMapPointCheck)
            {
                resMapPointCheck = true;
            }

            // The other branch restarts the countdown on the frame after it shows the tip, so this
            // flag is normally true there, and a switch to 4K also hides a tip that is already
            // shown.
            if (showResolutionTip)
            {
                showResolutionTip = false;
                HideResolutionTip();
            }
        }
        else
        {

            if (resMapPointCheck)
            {
                resMapPointCheck = false;
                TouchScript.Core.TouchManagerInstance.Instance.UpdateResolution();
            }

            if (set4KRes)
            {
                set4KRes = false;
            }

            // Each time the countdown runs out, the tip is shown and the next frame starts another
            // 3 s countdown.
            if (!ResourceMgr._Instance.IsHockeyShow && !showResolutionTip)
            {
                showResolutionTip = true;
                time = Time.realtimeSinceStartup;
            }
            if (showResolutionTip && (Time.realtimeSinceStartup - time) > 3)
            {
                showResolutionTip = false;
                SetResolutionTip();
            }
        }
    }
    /// <summary>
    /// "true" stops any darkening and lets Update fade the overlay out. "false" starts darkening
    /// only when no fade-out is pending and the overlay is not already Dark. Any other string is
    /// ignored.
    /// </summary>
    public void SetScreenSplash(string state)
    {
        if (state.Equals("true"))
        {
            if (splashFade != null) StopCoroutine(splashFade);
            m_isShowSleepImage = true;
            changing = false;
        }
        else if (state.Equals("false") && !m_isShowSleepImage && splashType != SplashType.Dark)
        {
            // An inactive overlay starts at alpha 0, so it fades in instead of appearing all at
            // once.
            if (!m_SleepImageObj.activeSelf)
            {
                m_SleepImageObj.SetActive(true);
                m_SleepImage.canvasRenderer.SetAlpha(0);
            }
            splashType = SplashType.Dark;
            if (splashFade != null) StopCoroutine(splashFade);
            splashFade = StartCoroutine(SplashDark());
        }
    }

    /// <summary>
    /// Cross-fades to alpha 1 over 1 s, then checks again after 1.1 s and restarts itself while
    /// alpha is below 0.98. It stores each new coroutine so SetScreenSplash can stop the latest
    /// one. At 0.98 or above it snaps alpha to exactly 1.
    /// </summary>
    IEnumerator SplashDark()
    {
        var alpha = m_SleepImage.canvasRenderer.GetAlpha();
        if (alpha < 0.98)
        {
            m_SleepImage.CrossFadeAlpha(1, 1f, true);
            yield return new WaitForSeconds(1.1f);
            splashFade = StartCoroutine(SplashDark());
        }
        else
        {
            m_SleepImage.canvasRenderer.SetAlpha(1);
        }
    }

    /// <summary>
    /// Hides the current canvas, pushes it onto the history and shows canvasType, and pushing the
    /// current type does nothing. For example, from Botton, pushing CarTag gives history [Botton]
    /// and pushing Effect gives [Botton, CarTag]. Pushing Botton after that takes Botton out of the
    /// history and gives [CarTag, Effect].
    /// </summary>
    public void PushCanves(CanvasType canvasType)
    {
        if (canvasType == curCanvasType)
        {
            return;
        }
        allCanvas[(int)curCanvasType].gameObject.SetActive(false);
        if (preCanvasType.Contains(canvasType))
        {
            preCanvasType.Remove(canvasType);
        }
        preCanvasType.Add(curCanvasType);
        curCanvasType = canvasType;
        allCanvas[(int)curCanvasType].gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides canvasType and removes it from the history, and if it was current, the last history
    /// entry becomes current. It does nothing while the history is empty. For example, with Effect
    /// current and history [Botton, CarTag], popping Effect makes CarTag current with [Botton],
    /// while popping Botton leaves Effect current with [CarTag].
    /// </summary>
    public void PopCanvas(CanvasType canvasType)
    {
        if (preCanvasType.Count <= 0)
        {
            return;
        }
        allCanvas[(int)canvasType].gameObject.SetActive(false);
        if (curCanvasType == canvasType)
        {
            curCanvasType = preCanvasType[preCanvasType.Count - 1];
            preCanvasType.Remove(curCanvasType);
        }
        else
        {
            preCanvasType.Remove(canvasType);
        }
        allCanvas[(int)curCanvasType].gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs the coroutine on this persistent object. func is called here to create the enumerator.
    /// </summary>
    public Coroutine ExtCoroutine(Func<IEnumerator> func)
    {
        return StartCoroutine(func());
    }

    public void SetResolutionTip()
    {
        if (resoulutionTip == null)
        {
            return;
        }
        if (!noticeCanvas.gameObject.activeSelf)
        {
            noticeCanvas.gameObject.SetActive(true);
        }
        resoulutionTip.gameObject.SetActive(true);
    }

    public void HideResolutionTip()
    {
        if (resoulutionTip == null)
        {
            return;
        }
        resoulutionTip.gameObject.SetActive(false);
        // The notice canvas is hidden only when it has at most one child, so other notices keep it
        // visible.
        if (noticeCanvas.gameObject.activeSelf && noticeCanvas.transform.childCount <= 1)
        {
            noticeCanvas.gameObject.SetActive(false);
        }
    }
}
