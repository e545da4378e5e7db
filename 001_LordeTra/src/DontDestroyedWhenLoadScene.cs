using LordeTra;
using UnityEngine;
using UnityEngine.UI;

// Root kept across scene loads: holds the tag rings and the notice panel.
public class DontDestroyedWhenLoadScene : MonoBehaviour
{
    public Transform m_tagResParentTrans;
    public RectTransform m_tagNoticeTrans;
    public Text m_noticeText;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void SetNoticeTextInfo(int noticeCount)
    {
        m_noticeText.text = string.Format(PQLocalizationMgr._Instance.GetText("请拿开桌面上的{0}个标签."), noticeCount);
    }
}
