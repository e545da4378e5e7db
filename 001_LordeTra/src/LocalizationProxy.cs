using UnityEngine;
using LordeTra;

/// <summary>
/// UGUI Text in children will be replaced by their translations.
/// </summary>
public class LocalizationProxy : MonoBehaviour
{
	/// <summary>
	/// Runs once in Awake and includes inactive children. Each Text's current content is the lookup
	/// key.
	/// </summary>
	void Awake()
	{
		var ts = transform.GetComponentsInChildren<UnityEngine.UI.Text>(true);
		if (ts != null && ts.Length > 0) {
			for(int i =0;i<ts.Length;i++)
			{
				ts[i].text =SingletonClass<LordeTra.PQLocalizationMgr>._Instance.GetText(ts[i].text);
			}		
		}
	}
}
