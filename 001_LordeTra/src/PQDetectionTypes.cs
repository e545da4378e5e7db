using System.Runtime.InteropServices;

// Data exchanged with the native detection library (PQDetectionSDKTool); layouts match the native structs.

public enum GET_DETECTION_DATA_MODE
{
	DEFAULT_MODE = 0,	// 轮询 ProcessDetectedData
	CALLBACK_MODE = 1,	// 底层回调 PFOnDetected
}

// 识别物体类型; -1 (未知) 在 MagicTableInterface 中改为 32
public enum ObjectType
{
	NORMAL_CUP_0 = 0,
	NORMAL_CUP_PQ = 1,
	SMARTPHONE = 2,
	BOTTLE_0 = 3,
	CAR_0 = 4,
	CAR_1 = 5,
	BOTTLE_1 = 6,
	JUICE_0 = 7,
	JUICE_1 = 8,
	SHUIJIN = 9,
	UNKNOWN = 32,
}

[StructLayout(LayoutKind.Sequential)]
public struct ObjectDetail
{
	public int id;
	public int status;	// 2: 移除
	public int type;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
	public byte[] type_description;
	public float cx;	// 0-1, y 向下
	public float cy;
	public float w;
	public float h;
}

[StructLayout(LayoutKind.Sequential)]
public struct TagDetail
{
	public int id;
	public int status;	// 2: 移除
	public int type;	// DeskTagMgr.TagType
	public float cx;
	public float cy;
	public float w;
	public float h;
}

[StructLayout(LayoutKind.Sequential)]
public struct DetectionData
{
	public int objectsCount;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
	public ObjectDetail[] objects;
	public int tagsCount;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
	public TagDetail[] tags;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct DEVICE_PLATFORM_INFO
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
	public string SN;	// 触摸框序列号, 如 PQ551234568
}
