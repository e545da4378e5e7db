using System.Collections.Generic;
using LordeTra;
using UnityEngine;

// Shows toasts from the Prefabs/Notice prefab, stacked under the notice canvas (or the given
// anchor); each notice removes itself from rectTransforms when its delay ends.
public class AlertManager : SingletonClass<AlertManager> {

	public enum AlertType
	{
		// 短提示
		Weak
	}

	public class NoticeInfo
	{
		public AlertType type;
		public string title;
		public string content;
		public RectTransform anchor;

		public NoticeInfo(AlertType type, string title, string content, RectTransform anchor)
		{
			this.type = type;
			this.title = title;
			this.content = content;
			this.anchor = anchor;
		}
	}

	private const float weakDelay = 2f;
	public List<RectTransform> rectTransforms = new List<RectTransform>();
	private GameObject m_noticePrefab;

	public void CreateOneAlert(NoticeInfo info)
	{
		if (m_noticePrefab == null)
		{
			m_noticePrefab = Resources.Load<GameObject>("Prefabs/Notice");
		}
		Transform parent = info.anchor != null ? info.anchor : OceanMainCamera._instace.noticeCanvas.transform;
		if (!parent.gameObject.activeSelf)
		{
			parent.gameObject.SetActive(true);
		}
		Notice notice = Instantiate(m_noticePrefab, parent).GetComponent<Notice>();
		notice.m_title = info.title;
		notice.m_showNotice = info.content;
		// A new toast goes below the ones still shown.
		float y = 0;
		foreach (RectTransform rect in rectTransforms)
		{
			y -= rect.sizeDelta.y;
		}
		notice.m_RectTransform.anchoredPosition = new Vector2(0, y);
		rectTransforms.Add(notice.m_RectTransform);
		StartCoroutine(notice.DelayDestory(weakDelay));
	}
}
