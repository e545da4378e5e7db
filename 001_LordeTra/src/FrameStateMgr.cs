using System;
using System.Runtime.InteropServices;
using LordeTra;
using UnityEngine;
using UnityEngine.SceneManagement;

// Knows the current scene, loads one scene at a time and holds the switch that lets InputManager
// create the detection SDK.
public class FrameStateMgr : SingletonClass<FrameStateMgr> {

	// The index is the scene id; 1 to 3 are the scenes with table detection.
	private static readonly string[] sceneNames = { "TempScene", "LordeTraProject", "Book", "Timeline" };
	private AsyncOperation m_loading;
	public bool canInitSdkTool = true;

	[DllImport("user32")]
	private static extern IntPtr GetActiveWindow();

	public string GetCurrentSceneName()
	{
		return SceneManager.GetActiveScene().name;
	}

	public int GetCurrentSceneId()
	{
		return Array.IndexOf(sceneNames, GetCurrentSceneName());
	}

	public bool IsMainOceanScene { get { return GetCurrentSceneName() == "LordeTraProject"; } }

	public bool IsTempScene { get { return GetCurrentSceneName() == "TempScene"; } }

	public bool IsLoadingScene()
	{
		return m_loading != null && !m_loading.isDone;
	}

	public void ChangeSceneAction(string sceneName)
	{
		if (!IsLoadingScene())
		{
			m_loading = SceneManager.LoadSceneAsync(sceneName);
		}
	}

	public void SetSdkToolStatus(bool canInit)
	{
		canInitSdkTool = canInit;
	}

	public void HighResF()
	{
		Screen.SetResolution(3840, 2160, true);
	}

	// The player window, owner of the Win32 file dialogs; there is no such handle off Windows.
	public IntPtr GetMainHandle()
	{
		return Environment.OSVersion.Platform == PlatformID.Win32NT ? GetActiveWindow() : IntPtr.Zero;
	}
}
