using UnityEngine;
using UnityEngine.UI;

// The settings window: opens and closes it and shows one page at a time; while it is open the
// ships take no fingers.
public class GlobalSettingMgr : MonoBehaviour {

	public static GlobalSettingMgr instance;
	public Text captionText;
	public GameObject settingPanel;
	public SettingWidget[] widgets;
	public bool isSettingOpened;
	private SettingWidget m_curWidget;

	void Awake()
	{
		instance = this;
	}

	public void OpenSetting()
	{
		settingPanel.SetActive(true);
		isSettingOpened = true;
		ShowWidget((int)LeftClickSettingType.General);
	}

	public void CloseSetting()
	{
		if (m_curWidget)
		{
			m_curWidget.OnChange();
			m_curWidget = null;
		}
		settingPanel.SetActive(false);
		isSettingOpened = false;
	}

	// Left menu click; the index is a LeftClickSettingType.
	public void ShowWidget(int type)
	{
		if (m_curWidget)
		{
			m_curWidget.OnChange();
		}
		m_curWidget = widgets[type];
		m_curWidget.OnLoad();
	}
}
