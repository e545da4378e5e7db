/*
 * Wraps PQDetectionSDKTool. Init starts it against a local detection service on port 53607, and
 * GetObjects pulls one frame, copying its tags and objects into the caller's lists. Init must have
 * created the tool before any other member is used.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagicTableInterface 
{
	private PQDetectionSDKTool m_pqDetectionSDKTool;
	private int initRet;
	public bool initStatus
	{
		get{
			return initRet == 0;
		}
	}
	public int Init()
	{		
		// A repeated Init returns the stored result without retrying.
		if(m_pqDetectionSDKTool == null){
			m_pqDetectionSDKTool = new PQDetectionSDKTool();
			initRet =  m_pqDetectionSDKTool.InitAndRunEx ("127.0.0.1", 53607, GET_DETECTION_DATA_MODE.DEFAULT_MODE, null);
		}
		return initRet;
	}
	
	public bool GetPlatFormInfo(ref DEVICE_PLATFORM_INFO devicePlatformInfo)
	{
		return m_pqDetectionSDKTool.GetPlatFormInfo (ref devicePlatformInfo);
	}
	
	public int GetDeviceStatus()
	{
		return m_pqDetectionSDKTool.GetDeviceStatus ();
	}
	
	public void Release()
	{
		if (m_pqDetectionSDKTool != null) {
			m_pqDetectionSDKTool.ShutdownAndReleaseEx ();
		}
	}
	
	public int GetObjects(ref List<TagDetail> lTags, ref List<ObjectDetail> lBigPoints, ref ObjectDetail obj)
	{
		DetectionData data = new DetectionData();
		lTags.Clear ();
		lBigPoints.Clear ();
		// obj is reset to UNKNOWN so that it names a car only when one is found this frame.
		m_pqDetectionSDKTool.InitObjectDetail (ref obj);
		obj.type = (int)ObjectType.UNKNOWN;
		int ret = m_pqDetectionSDKTool.ProcessDetectedFrameEx (ref data);
		if (ret == 0) {
			//转换TAG
			for (int i = 0; i < data.tagsCount; i++) {
				// Tags with status 2 are dropped.
				if(data.tags[i].status != 2)
					lTags.Add (data.tags [i]);
			}
			
			//转换objs
			for (int i = 0; i < data.objectsCount; i++) {
				// An SDK type of -1 is mapped to UNKNOWN.
				if(data.objects[i].type == -1)
				{
					data.objects[i].type = (int)ObjectType.UNKNOWN;
				}
				if (data.objects[i].type == (int)ObjectType.CAR_0 || data.objects[i].type == (int)ObjectType.CAR_1)
				{
					// The last car in the frame wins. A car also goes into lBigPoints unless its
					// status is 2.
					obj = data.objects[i];
				}
				
				if(data.objects[i].status != 2){
					lBigPoints.Add (data.objects [i]);
				}
			}
		}
		// On a nonzero ret the lists stay empty and obj stays UNKNOWN.
		return ret;
	}
}
