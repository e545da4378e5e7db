using System.Diagnostics;
using UnityEngine;

// Opens another app over the container; isOpendOtherApp stays true while that app runs, so the
// buttons under it ignore clicks.
public class AppContainerControl : MonoBehaviour {

	public bool isOpendOtherApp;
	private Process m_app;

	public void OpenApp(string appPath)
	{
		if (isOpendOtherApp)
		{
			return;
		}
		ProcessStartInfo info = new ProcessStartInfo(appPath);
		info.UseShellExecute = true;
		m_app = Process.Start(info);
		isOpendOtherApp = m_app != null;
	}

	void Update()
	{
		if (isOpendOtherApp && m_app != null && m_app.HasExited)
		{
			isOpendOtherApp = false;
			m_app = null;
		}
	}
}
