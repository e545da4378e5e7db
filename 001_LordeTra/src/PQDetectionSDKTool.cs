/*
 * Wraps a native detection library. InitAndRunEx checks its arguments, turns the host into ASCII
 * bytes and starts the library with a data mode and an optional callback. ShutdownAndReleaseEx
 * stops the library only after a successful start. ProcessDetectedFrameEx reads a frame into a
 * DetectionData, which the Init helpers can first reset to empty values. GetDeviceStatus and
 * GetPlatFormInfo pass straight through to the library.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public class PQDetectionSDKTool
{
	/// <summary>
	/// The native library calls this delegate through a function pointer that uses the Cdecl
	/// convention.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void PFOnDetected(DetectionData detectionData);

	private bool m_initOK;
	/// <summary>
	/// Holding the delegate in a field keeps it reachable after InitAndRunEx returns. A delegate
	/// that has been collected would leave the library holding a dead pointer.
	/// </summary>
	private PFOnDetected m_onDetected;
	private byte[] m_baHostIP;
	private ushort m_port;
	private GET_DETECTION_DATA_MODE m_callbackMode = GET_DETECTION_DATA_MODE.CALLBACK_MODE;

	[DllImport("PQDetectionSDKTool", EntryPoint = "InitAndRun", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]//import dll
	private static extern int InitAndRun(byte[] hostIP, ushort port, int callbackMode, PFOnDetected OnDetected);
	[DllImport("PQDetectionSDKTool", EntryPoint = "ShutdownAndRelease", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]//import dll
	private static extern void ShutdownAndRelease();
	[DllImport("PQDetectionSDKTool", EntryPoint = "ProcessDetectedData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]//import dll
	private static extern int ProcessDetectedData(ref DetectionData detectionData);
	[DllImport("PQDetectionSDKTool", EntryPoint = "GetPlatFormInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]//import dll
	private static extern int GetPlatFormInfo_Internal(ref DEVICE_PLATFORM_INFO device_info);
	[DllImport("PQDetectionSDKTool", EntryPoint = "ChangeRequest", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]//import dll
	private static extern void ChangeRequest(bool openBigPointFilter);
	[DllImport("PQDetectionSDKTool", EntryPoint = "GetDeviceStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]//import dll
	private static extern int GetDeviceStatus_Internal();

	~PQDetectionSDKTool()
	{
	}

	public void OnDetected(DetectionData detectionData)
	{
	}

	public bool GetPlatFormInfo(ref DEVICE_PLATFORM_INFO devicePlatformInfo)
	{
		return GetPlatFormInfo_Internal(ref devicePlatformInfo) == 0;
	}

	/// <summary>
	/// Returns 1 when callback mode has no callback, 2 for an empty host, 3 for port 0, and
	/// otherwise the native result. m_initOK is set only when the result is 0. Mode and callback
	/// are stored before the host check, so they change even if a later check fails.
	/// </summary>
	public int InitAndRunEx(string hostIP = "127.0.0.1", ushort port = 53607, GET_DETECTION_DATA_MODE callbackMode = GET_DETECTION_DATA_MODE.DEFAULT_MODE, PFOnDetected OnDetected = null)
	{
		if (callbackMode == GET_DETECTION_DATA_MODE.CALLBACK_MODE && OnDetected == null)
		{
			return 1;
		}
		m_callbackMode = callbackMode;
		m_onDetected = OnDetected;
		if (string.IsNullOrEmpty(hostIP))
		{
			return 2;
		}
		Encoding unicode = Encoding.Unicode;
		byte[] unicodeHost = unicode.GetBytes(hostIP);
		// The conversion to ASCII turns any non-ASCII character into '?'.
		m_baHostIP = Encoding.Convert(unicode, Encoding.ASCII, unicodeHost);
		if (port < 1 || port > 65535)
		{
			return 3;
		}
		m_port = port;
		int initResult = InitAndRun(m_baHostIP, m_port, (int)m_callbackMode, m_onDetected);
		if (initResult != 0)
		{
			return initResult;
		}
		m_initOK = true;
		return 0;
	}

	public void ShutdownAndReleaseEx()
	{
		// Without a successful start, or on a second call, the native shutdown is skipped.
		if (m_initOK)
		{
			ShutdownAndRelease();
		}
		m_initOK = false;
	}

	public int ProcessDetectedFrameEx(ref DetectionData detectionData)
	{
		return ProcessDetectedData(ref detectionData);
	}

	/// <summary>
	/// Marks a slot as empty with -1 for id, status and type, and zero for geometry. A
	/// type_description that exists has its first 256 bytes cleared, so it must be at least that
	/// long.
	/// </summary>
	public void InitObjectDetail(ref ObjectDetail pObjectDetail)
	{
		pObjectDetail.id = -1;
		pObjectDetail.status = -1;
		pObjectDetail.type = -1;
		if (pObjectDetail.type_description != null)
		{
			Array.Clear(pObjectDetail.type_description, 0, 256);
		}
		pObjectDetail.cx = 0f;
		pObjectDetail.cy = 0f;
		pObjectDetail.w = 0f;
		pObjectDetail.h = 0f;
	}

	public void InitTagDetail(ref TagDetail pTagDetail)
	{
		pTagDetail.id = -1;
		pTagDetail.status = -1;
		pTagDetail.type = -1;
		pTagDetail.cx = 0f;
		pTagDetail.cy = 0f;
		pTagDetail.w = 0f;
		pTagDetail.h = 0f;
	}

	/// <summary>
	/// Sets both counts to 0 and resets the first 16 objects and the first 4 tags, so those arrays
	/// must hold at least that many entries.
	/// </summary>
	public void InitDetectionData(ref DetectionData detectionData)
	{
		detectionData.objectsCount = 0;
		for (int i = 0; i < 16; i++)
		{
			InitObjectDetail(ref detectionData.objects[i]);
		}
		detectionData.tagsCount = 0;
		for (int i = 0; i < 4; i++)
		{
			InitTagDetail(ref detectionData.tags[i]);
		}
	}

	public int GetDeviceStatus()
	{
		return GetDeviceStatus_Internal();
	}
}
