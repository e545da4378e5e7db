/*
 * A notice panel whose body text, once set, grows its text box and the whole panel whenever the
 * text needs more height than the box has. DelayDestory waits, removes the panel's RectTransform
 * from AlertManager's rectTransforms list, and then destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LordeTra;

public class Notice : MonoBehaviour {

    public Text m_Content;
    public Text m_Title;
    private RectTransform rectTransform;
    public string m_showNotice
    {
        get
        {
            return m_Content.text;
        }
        set
        {
            m_Content.text = value;
            // Empty text skips the fit. The panel only ever grows and never shrinks back for
            // shorter text.
            if (!string.IsNullOrEmpty(value))
            {
                CheckTextArea();
            }
        }
    }

    public RectTransform m_RectTransform
    {
        get
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            return rectTransform;
        }
    }
    public string m_title
    {
        set
        {
            m_Title.text = value;
        }
    }

    void CheckTextArea()
    {
        var oldHegiht = m_Content.rectTransform.sizeDelta.y;
        // delta is the box height minus the height the text needs, and a positive value means the
        // text already fits. For example, a box of 100 with 140 needed gives delta -40: the box
        // becomes 140, the panel grows by 40, and the text moves down 20, half the growth.
        var delta = oldHegiht - m_Content.preferredHeight;
        if (delta > 0)
        {
            return;
        }

        m_Content.rectTransform.sizeDelta = new Vector2(m_Content.rectTransform.sizeDelta.x, m_Content.preferredHeight);
        var a = Mathf.Abs(delta);
        m_RectTransform.sizeDelta = new Vector2(m_RectTransform.sizeDelta.x, m_RectTransform.sizeDelta.y + a);
        m_Content.rectTransform.anchoredPosition = new Vector2(m_Content.rectTransform.anchoredPosition.x, m_Content.rectTransform.anchoredPosition.y - a/2);
    }

    public virtual void OnSettingTextFinished(RectTransform anchor,Vector2 rawPos)
    {

    }
    public IEnumerator DelayDestory(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        SingletonClass<AlertManager>._Instance.rectTransforms.Remove(m_RectTransform);
        DestroyImmediate(this.gameObject);
    }
}
