using UnityEngine;

// A "lift this tag" notice placed on a ring (prefab Prefabs/TagNoticePrefab). DeskTagMgr keeps its
// entry itself.
public class TagNotice : MonoBehaviour
{
    public RectTransform m_RectTransform;

    void Awake()
    {
        m_RectTransform = transform as RectTransform;
    }

    public void DestroyTag()
    {
        Destroy(gameObject);
    }
}
