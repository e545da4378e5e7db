using LordeTra;

// Lives across scenes: once DeskTagMgr has sent the app to TempScene, loads the scene of the tag
// that asked for it.
public class TempStaticSceneMgr : SingletonClass<TempStaticSceneMgr> {

	private DeskTagMgr.TagType m_loadingType = DeskTagMgr.TagType.None;

	public void UpdateLoadingType(DeskTagMgr.TagType tagType)
	{
		m_loadingType = tagType;
	}

	void Update()
	{
		if (m_loadingType == DeskTagMgr.TagType.None || !FrameStateMgr._Instance.IsTempScene || FrameStateMgr._Instance.IsLoadingScene())
		{
			return;
		}
		string sceneName = DeskTagMgr._Instance.GetSceneNameByTag(m_loadingType);
		m_loadingType = DeskTagMgr.TagType.None;
		FrameStateMgr._Instance.ChangeSceneAction(sceneName);
	}
}
