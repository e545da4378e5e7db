using DG.Tweening;
using UnityEngine;

// The ring under a tag on the table (prefab Prefabs/TagRes). m_ringParentTrans follows the tag; its
// first playNum children are the ring items shown.
public class TagObject : MonoBehaviour
{
    public int playNum;
    public RectTransform m_ringParentTrans;
    public DeskTagMgr.TagType m_tagType;
    private bool m_destroying = false;

    void Start()
    {
        CheckWhenInsertUsb();
    }

    public void CheckWhenInsertUsb()
    {
        for (int i = 0; i < m_ringParentTrans.childCount; i++)
        {
            m_ringParentTrans.GetChild(i).gameObject.SetActive(i < playNum);
        }
    }

    // 圆环缩小消失后销毁，再移除 DeskTagMgr 中的记录（提示框在此之前已由 RemoveTag 销毁）
    public void DestroyTag()
    {
        if (m_destroying)
        {
            return;
        }
        m_destroying = true;
        m_ringParentTrans.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
        {
            DeskTagMgr._Instance.RemoveDicTag(m_tagType);
            Destroy(gameObject);
        });
    }
}
