using UnityEngine;

// One page of the settings window: GlobalSettingMgr shows it with OnLoad and leaves it with
// OnChange.
public class SettingWidget : MonoBehaviour {

	protected LeftClickSettingType widgetType;

	public virtual void OnLoad()
	{
		gameObject.SetActive(true);
	}

	public virtual void OnChange()
	{
		gameObject.SetActive(false);
	}
}

// The entries of the settings window's left menu, in the order of GlobalSettingMgr.widgets.
public enum LeftClickSettingType
{
	General,
	PhoneIdentify
}
