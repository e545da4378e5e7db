/*
 * A tab button that CarTagMgr drives. MovePos records its place and shifts it aside, PlayAnim
 * slides it back with a fade-in, and a click shows the pressed look and reports the button to the
 * manager. MovePos must run before PlayAnim, since PlayAnim tweens toward the recorded position.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarTagBtn : MonoBehaviour
{
    public Sprite normal;
    public Sprite Press;
    private Image sr;
    public Text text;
    
    [System.NonSerialized]
    public int index;
    
    private Button m_btn;

    [HideInInspector]
    public CarTagMgr mgr;

    public RectTransform rt;
    
    private Vector2 rawPos;

    public void MovePos(float dir)
    {
        rawPos = rt.anchoredPosition;
        // The shift is 50 units times dir: at (100, 20) with dir 1 it moves to (150, 20), and
        // PlayAnim returns it to (100, 20).
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x+50*dir,rt.anchoredPosition.y);
    }
    
    /// <summary>
    /// 播放动画
    /// </summary>
    public void PlayAnim()
    {
        // The click listener from Awake or an earlier call is replaced, so a click raises
        // OnMouseDown once.
        sr = GetComponent<Image>();
        m_btn = GetComponent<Button>();
        m_btn.onClick.RemoveListener(OnMouseDown);
        m_btn.onClick.AddListener(OnMouseDown);
        iTween.ValueTo(gameObject,iTween.Hash("from",rt.anchoredPosition,"to",rawPos,"time",1.17f,"easeType",iTween.EaseType.easeOutExpo,"onupdatetarget",gameObject,"onupdate","TweenValue"));
        sr.canvasRenderer.SetAlpha(0);
        text.canvasRenderer.SetAlpha(0);
        TweenAlpha(1);
    }

    private void TweenValue(Vector2 position)
    {
        rt.anchoredPosition = position;
    }

    private void TweenAlpha(float value)
    {
        sr.CrossFadeAlpha(value,1.17f,true);
        text.CrossFadeAlpha(value,1.17f,true);
    }

    void Awake()
    {
        sr = GetComponent<Image>();
        m_btn = GetComponent<Button>();
        m_btn.onClick.AddListener(OnMouseDown);
    }

    void OnMouseDown()
    {
        if(sr)
        {
            sr.sprite = Press;
            
            text.color = new Color(0,0.259f,0.361f);
        }
        else
        {
            // Without a cached Image, a click only fetches the components and adds the listener,
            // so the pressed look first shows on the next click.
            sr = GetComponent<Image>();
            m_btn = GetComponent<Button>();
            m_btn.onClick.AddListener(OnMouseDown);
        }
        if(mgr)
        {
            // The manager is told only when this index differs from the current selection, so
            // repeated clicks on the chosen tab do not select it again.
            if (mgr.carTagSelectBtn == null || mgr.carTagSelectBtn.index != index)
            {
                mgr.SetSelectBtn(this);
            }
        }
    }

    public void Reset()
    {
        if(sr)
        {
            sr.sprite = normal;
            text.color = new Color(1,1,1);
        }
    }

    public void ManualDown()
    {
        OnMouseDown();
    }
}
