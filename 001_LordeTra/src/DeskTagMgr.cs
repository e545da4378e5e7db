/*
 * Keeps at most one desk tag object per TagType, creates or moves it on request, and uses tags to
 * switch scenes through a temporary loading scene. tagObjsDic is the shared record of live tags:
 * LoadOneTag fills it, RemoveDicTag empties it, and the ring-count and notice code read it. An app
 * launch requested while tags exist is held in m_curOpenApp and shown as a notice per tag. When
 * RemoveDicTag drops the last tag, the notice panel is hidden and the held app is launched.
 * Objects are parented under transforms on a DontDestroyedWhenLoadScene found lazily through
 * InitTrans.
 */
using System.Collections.Generic;
using LordeTra;
using UnityEngine;

public class DeskTagMgr : SingletonClass<DeskTagMgr> {

	/// <summary>
	/// 类型
	/// </summary>
	public enum TagType
	{
		/// <summary>
		/// 海洋
		/// </summary>
		OceanTag,
		/// <summary>
		/// 课本
		/// </summary>
		BookTag,
		/// <summary>
		/// 时间轴
		/// </summary>
		TimelineTag,
		/// <summary>
		/// 未设置
		/// </summary>
		None = -1
	}
	public int m_TagType = 0;
	/// <summary>
	/// One live TagObject per type; whether a key is present decides whether LoadOneTag
	/// instantiates or only moves.
	/// </summary>
	public Dictionary<TagType, TagObject> tagObjsDic = new Dictionary<TagType, TagObject>();
	/// <summary>
	/// Notice overlays built by LoadTagNotice, each keyed to the tag whose ring position it copies.
	/// </summary>
	private Dictionary<TagType, TagNotice> tagNoticeDic = new Dictionary<TagType, TagNotice>();
	private DontDestroyedWhenLoadScene dontDestroyedWhenLoadScene;
	private GameObject m_TagPrefab;
	private GameObject m_tagNoticePrefab;
	/// <summary>
	/// App name waiting to launch once every tag is gone; while non-empty, LoadTagNotice ignores
	/// new requests.
	/// </summary>
	private string m_curOpenApp;
	/// <summary>
	/// True while the notice panel is up; LoadSceneByTag refuses to switch scenes while it is set.
	/// </summary>
	public bool m_hasTagNotice = false;
	public int m_TagObjectSelectIndex = 1;
	public DeskTagMgr()
	{
	}

	private void InitTrans()
	{
		dontDestroyedWhenLoadScene = GameObject.FindObjectOfType<DontDestroyedWhenLoadScene>();
	}

	/// <summary>
	/// Creates the tag on first call for a type; on later calls only moves its ring and any notice
	/// to pos. The angle argument is passed along unused.
	/// </summary>
	public void LoadOneTag(TagType tagType,Vector2 pos,float angle = 0f)
	{
		// None (-1) and any cast value above TimelineTag fall outside the range and are dropped,
		// as are all calls while the car effect is active.
		if (tagType > TagType.TimelineTag||tagType < TagType.OceanTag||(CarTagMgr.me&&CarTagMgr.me.hasCarEffect))
		{
			return;
		}

		if (!tagObjsDic.ContainsKey(tagType))
		{
			// Example: without USB, BookTag gives 2 and OceanTag gives 0.
			int playNum = UpdateRingNum (tagType);

			if (dontDestroyedWhenLoadScene== null)
			{
				this.InitTrans();
			}

			if (m_TagPrefab)
			{
				// The fields are written on the prefab before Instantiate, so the clone starts
				// with this position, type and ring count.
				TagObject tagObject = m_TagPrefab.GetComponent<TagObject>();
				tagObject.playNum = playNum;
				tagObject.m_ringParentTrans.anchoredPosition = pos;
				tagObject.m_tagType = tagType;

				GameObject tag = Instantiate(m_TagPrefab, dontDestroyedWhenLoadScene.m_tagResParentTrans);
				TagObject mobileTagObject = tag.GetComponent<TagObject>();
				tagObjsDic.Add(tagType, mobileTagObject);
				LoadSceneByTag(tagType);
			}
			else
			{
				// Loads the prefab and retries the same call, which then takes the instantiate
				// branch.
				this.InitPrefab();
				LoadOneTag(tagType,pos,angle);
			}
		}
		else
		{
			tagObjsDic[tagType].m_ringParentTrans.anchoredPosition = pos;
			if (m_hasTagNotice&&tagNoticeDic.ContainsKey(tagType))
			{
				tagNoticeDic[tagType].m_RectTransform.anchoredPosition = pos;
			}
		}
	} 

	public void InitPrefab()
	{
		if (m_TagPrefab == null)
		{
			m_TagPrefab = Resources.Load<GameObject>("Prefabs/TagRes");
		}
	}
	/// <summary>
	/// Asks each object to destroy itself; the dictionary entries are dropped separately by
	/// RemoveDicTag.
	/// </summary>
	public void RemoveTag(TagType tagType)
	{
		if (tagObjsDic.ContainsKey(tagType))
		{
			tagObjsDic[tagType].DestroyTag ();
		}
		if (tagNoticeDic.ContainsKey(tagType))
		{
			tagNoticeDic[tagType].DestroyTag();
		}
	}
	/// <summary>
	/// Drops the entries for tagType and refreshes the notice count. When this removes the last tag
	/// while a notice is up, it hides the panel and launches the held app.
	/// </summary>
	public void RemoveDicTag(TagType tagType)
	{
		if (tagObjsDic.ContainsKey(tagType))
		{
			tagObjsDic [tagType] = null;
			tagObjsDic.Remove (tagType);
		}
		if (tagNoticeDic.ContainsKey(tagType))
		{
			tagNoticeDic[tagType] = null;
			tagNoticeDic.Remove(tagType);
			dontDestroyedWhenLoadScene.SetNoticeTextInfo(tagNoticeDic.Count);
		}
		if (tagObjsDic.Count == 0&&m_hasTagNotice)
		{
			if (dontDestroyedWhenLoadScene == null)
			{
				this.InitTrans();
			}

			if (dontDestroyedWhenLoadScene.m_tagNoticeTrans.gameObject.activeSelf)
			{
				dontDestroyedWhenLoadScene.m_tagNoticeTrans.gameObject.SetActive(false);
				if (!string.IsNullOrEmpty(m_curOpenApp))
				{
					// The name is copied and the state cleared before launching, so LoadTagNotice
					// accepts a new request afterwards.
					string name = m_curOpenApp;
					m_curOpenApp = null;
					m_hasTagNotice = false;

					InputManager._Instance.StartLanchApp(name);
				}
			}
		}
	}
	/// <summary>
	/// OceanTag, BookTag and TimelineTag have a scene; any other value yields an empty string.
	/// </summary>
	public string GetSceneNameByTag(TagType tagType)
	{
		string sceneName = string.Empty;
		if (tagType == TagType.OceanTag)
		{
			sceneName = "LordeTraProject";
		}
		else if (tagType == TagType.BookTag)
		{
			sceneName = "Book";
		}
		else if (tagType == TagType.TimelineTag)
		{
			sceneName = "Timeline";
		}
		return sceneName;
	}
	/// <summary>
	/// Display name shown in the "already in scene" toast, which can differ from the scene name
	/// used for loading.
	/// </summary>
	private string GetSceneNameProByTag(TagType tagType)
	{
		string sceneName = string.Empty;
		if (tagType == TagType.OceanTag)
		{
			sceneName = "Home Screen";
		}
		else if (tagType == TagType.BookTag)
		{
			sceneName = "EBook";
		}
		else if (tagType == TagType.TimelineTag)
		{
			sceneName = "Timeline";
		}
		return sceneName;
	}
	/// <summary>
	/// Every real switch goes through "TempScene", after TempStaticSceneMgr is told the target tag.
	/// isForce skips the check that compares against the current scene.
	/// </summary>
	public void LoadSceneByTag(TagType tagType, bool isForce = false)
	{
		// No switch during a load, inside the temp scene, while a notice is shown, or while
		// spawnPosTouchId differs from its default.
		if (FrameStateMgr._Instance.IsLoadingScene() || FrameStateMgr._Instance.IsTempScene || m_hasTagNotice || LordeTra.Phone.PhoneStateValue.spawnPosTouchId != LordeTra.Phone.PhoneStateValue.DEFUALTTOUCHID)
		{
			return;
		}
		if (isForce)
		{
			TempStaticSceneMgr._Instance.UpdateLoadingType(tagType);
			FrameStateMgr._Instance.ChangeSceneAction("TempScene");
		}
		else
		{
			string sceneNamne = GetSceneNameByTag(tagType);
			bool isCurScene = sceneNamne == FrameStateMgr._Instance.GetCurrentSceneName();
			if (!isCurScene)
			{
				TempStaticSceneMgr._Instance.UpdateLoadingType(tagType);
				FrameStateMgr._Instance.ChangeSceneAction("TempScene");
			} else
			{
				InputManager._Instance.SetOneMessageToToast(AlertManager.AlertType.Weak, string.Format(PQLocalizationMgr._Instance.GetText("已经在{0}场景."), GetSceneNameProByTag(tagType)),string.Empty);
			}
		}
	}
	/// <summary>
	/// Inverse of GetSceneNameByTag; for example "Book" gives BookTag, and any unmatched name gives
	/// None.
	/// </summary>
	public TagType GetTagTypeByString(string str)
	{
		TagType tagType= TagType.None;
		if (str == "LordeTraProject")
		{
			tagType = TagType.OceanTag;
		}
		else if (str == "Book")
		{
			tagType = TagType.BookTag;
		}
		else if (str == "Timeline")
		{
			tagType = TagType.TimelineTag;
		}
		return tagType;
	}
	public TagType GetCurrentTag()
	{
		return GetTagTypeByString(FrameStateMgr._Instance.GetCurrentSceneName());
	}
	public void LoadSceneByTagString(string sceneName)
	{
		TagType tagType = TagType.None;
		tagType = GetTagTypeByString(sceneName);
		if (tagType!= TagType.None)
		{
			LoadSceneByTag(tagType);
		}
	}
	/// <summary>
	/// Ring count for a new tag: the flow image directory count for OceanTag with USB, 0 for
	/// OceanTag without USB, and 2 for the other tags.
	/// </summary>
	public int UpdateRingNum(TagType tagType)
	{
		int num = 0;
		if (InputManager._Instance.hasUsb)
		{
			if (tagType == TagType.OceanTag)
			{
				num = FlowImageMgr._Instance.GetFlowImageDirNum();
			}
			else
			{
				num = 2;
			}
		}
		else
		{
			if (tagType == TagType.OceanTag)
			{
				num = 0;
			}
			else
			{
				num = 2;
			}
		}
		return num;
	}
	/// <summary>
	/// Updates the current scene's tag after a USB change. Without USB num stays 0, and any value
	/// under 2 leaves the tag unchanged. For example, one flow image directory skips the update.
	/// </summary>
	public void UpdateRingNum()
	{
		int num = 0;
		if (InputManager._Instance.hasUsb)
		{
			if (FrameStateMgr._Instance.IsMainOceanScene)
			{
				num = FlowImageMgr._Instance.GetFlowImageDirNum();
			}
			else
			{
				num =  2;
			}
		}
		TagType tagType = GetTagTypeByString(FrameStateMgr._Instance.GetCurrentSceneName());
		if (tagObjsDic.ContainsKey(tagType)&&num>=2)
		{
			tagObjsDic[tagType].playNum = num;
			tagObjsDic[tagType].CheckWhenInsertUsb();
		}
		
	}
	public bool HasTag
	{
		get
		{
			if (tagObjsDic.Count > 0)
			{
				return true;
			}
			return false;
		}
	}
	public int TagsNum
	{
		get
		{
			return tagObjsDic.Count;
		}
	}
	/// <summary>
	/// With no tags the app launches at once. Otherwise the app is held, and every tag without a
	/// notice gets one at its ring position.
	/// </summary>
	public void LoadTagNotice(string appName)
	{
		if (!string.IsNullOrEmpty(m_curOpenApp))
		{
			return;
		}
		if (tagObjsDic.Count == 0)
		{
			m_curOpenApp = null;
			m_hasTagNotice = false;
			InputManager._Instance.StartLanchApp(appName);
			return;
		}
		m_curOpenApp = appName;
		m_hasTagNotice = true;
		if (dontDestroyedWhenLoadScene == null)
		{
			InitTrans();
		}

		if (!dontDestroyedWhenLoadScene.m_tagNoticeTrans.gameObject.activeSelf)
		{
			dontDestroyedWhenLoadScene.m_tagNoticeTrans.gameObject.SetActive(true);
		}
		foreach (var item in tagObjsDic)
		{
			if (m_tagNoticePrefab == null)
			{
				m_tagNoticePrefab = Resources.Load<GameObject>("Prefabs/TagNoticePrefab");
			}
			if (!tagNoticeDic.ContainsKey(item.Key))
			{
				GameObject go = GameObject.Instantiate<GameObject>(m_tagNoticePrefab, dontDestroyedWhenLoadScene.m_tagNoticeTrans);
				
				TagNotice tagNotice = go.GetComponent<TagNotice>();
				if (tagNotice)
				{
					tagNotice.m_RectTransform.anchoredPosition = item.Value.m_ringParentTrans.anchoredPosition;
					tagNoticeDic.Add(item.Key,tagNotice);
				}
			}
		}
		dontDestroyedWhenLoadScene.SetNoticeTextInfo(tagNoticeDic.Count);
	}
	/// <summary>
	/// Drops the held app without launching it.
	/// </summary>
	public void DeleteAllNotice()
	{
		m_curOpenApp = null;
		m_hasTagNotice = false;
		if (tagNoticeDic != null && tagNoticeDic.Count > 0)
		{
			// Keys are copied first because the loop writes dictionary values, which would
			// invalidate an enumerator over Keys.
			List<TagType> noticeKeyList = new List<TagType>(tagNoticeDic.Keys);
			for (int i = 0; i < noticeKeyList.Count; i++)
			{
				TagType  key = noticeKeyList[i];
				TagNotice tagNotice = tagNoticeDic[key];
				if (tagNotice)
				{
					tagNoticeDic[key].DestroyTag();
					tagNoticeDic[key] = null;
				}
			}
		}
		tagNoticeDic.Clear();
	}
}
