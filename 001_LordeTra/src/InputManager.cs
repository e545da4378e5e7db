/*
 * Polls a tabletop detection SDK through MagicTableInterface each frame and turns the detected
 * objects, tags and car into calls on ResourceMgr, DeskTagMgr, PQNormalEffectMgr and the phone
 * ripple effect. It also tracks TouchScript touch pointers in a dictionary and re-raises them as
 * PQTouch events. Init must run first: it sets the screen factor, prepares the LordeTraExt folder
 * tree and hooks the TouchScript handlers. Update creates the SDK wrapper lazily once
 * FrameStateMgr allows it. Ids and tag types seen in earlier frames are kept in grassId and
 * tagTypes, so anything missing from the newest frame gets removed. ReleaseByMan and the finalizer
 * release the SDK and unhook the touch handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using LordeTra.UpdateWork;
using System;
using System.Diagnostics;
using System.IO;
using TouchScript;
using TouchScript.Pointers;
using Debug = UnityEngine.Debug;

public class InputManager: LordeTra.SingletonClass<InputManager> {
	public enum Platform
	{
		PC = 1,		//pc或者模拟器
		Android = 2,	//Phone
	}
	public enum DotType {
		None = 0,		// 没有任何点
		SmallDot = 1,	// 小点
		BigDot = 2		// 大点
	}
	public Platform _Platform{get{return _platform;}}
	public MagicTableInterface magictableInterface{get{return m_magicTableInterface;}}
	public float _Screen_Factor;	// dpi和unity3d渲染dpi系数  
	public double Small_Dot_Radius = 0.009;  
	public double Big_Dot_Radius = 0.015;
	public string usbPath;
	public bool hasUsb;
	public bool hasBigPoint = false;
	public float[] tagTypeTime = new float[4];
	
	private Platform _platform = Platform.PC;
	private MagicTableInterface m_magicTableInterface;
	private DotType _curDotType = DotType.None;
	private bool _inited = false;
	private int _preTouchCount = 0;//每帧touch数量,小于大于0时有用
	private Touch[] _preTouches;//解决2.时(如:单指viewport滚动1.缩放的具体手势)不能获取到preTouch
	private AndroidJavaClass _androidJavaClass;
	private AndroidJavaObject _androidJavaObject;
	
	private bool _alreadyDoubleClick = false;
	private List<ObjectDetail> m_lBigPoints = new List<ObjectDetail>();
	private List<TagDetail> m_lTags = new List<TagDetail>();
	private ObjectDetail m_obj = new ObjectDetail();
	private bool hasCarModel = false;
	private bool hasSpecialModel = false;
	private int specialModelId = 0;
	private int carModelId = 0;

	public void Init()
	{
		// The guard keeps the touch handlers from being added twice; a second subscription would
		// raise every touch event twice.
		if (_inited)
			return;
		
		_platform = Platform.PC;
		_curDotType = DotType.None;
		_preTouchCount = 0;
		// For any nonzero dpi the factor works out to 0.5. For example, dpi 96 gives pixel 192,
		// and 96 / 192 = 0.5. An unknown dpi (0) gives 0.5 too.
		float pixel = Screen.dpi / 0.5f;
		_Screen_Factor = pixel > 0 ? Screen.dpi / pixel : 0.5f; 
        UpdateUsbInfo();
		RegisterTouch();
        _inited = true;
		
	}
    //更新usb数据
    public void UpdateUsbInfo()
    {
		// The folder lives under the process working directory. hasUsb becomes true whether or not
		// the folder already existed, so it only means the folder is ready.
		string rootPath = System.Environment.CurrentDirectory + "/LordeTraExt";
        if (!Directory.Exists(rootPath))
        {
            CreateRootPath(rootPath);
        }
        
		hasUsb = true;
		usbPath = rootPath;
    }

    /// <summary>
    /// Runs only when the root folder is missing, and builds the root plus its Books, Timeline,
    /// FlowImage and SmartTable subfolders; Directory.CreateDirectory does nothing for a folder
    /// that already exists.
    /// </summary>
    private void CreateRootPath(string rootPath) {
        Directory.CreateDirectory(rootPath);
        string p = rootPath + "/Books";
        if (!Directory.Exists(p))
            Directory.CreateDirectory(p);
        p = rootPath + "/Timeline";
        if (!Directory.Exists(p))
            Directory.CreateDirectory(p);
        p = rootPath + "/FlowImage";
        if(!Directory.Exists(p))
            Directory.CreateDirectory(p);
        p = rootPath + "/SmartTable";
        if (!Directory.Exists(p))
            Directory.CreateDirectory(p);
    }
    public void Update()
	{
		// The wrapper is created only after FrameStateMgr reports canInitSdkTool, and it stays
		// until ReleaseByMan sets it to null, so its Init runs once per creation.
		if(m_magicTableInterface == null && FrameStateMgr._Instance.canInitSdkTool){
			m_magicTableInterface = new MagicTableInterface();
			m_magicTableInterface.Init();
		}
		
		// While unfocused, without a working device, or while the hockey view shows, the whole
		// frame is skipped; no removal pass runs, so objects and tags already shown stay.
		if(m_magicTableInterface == null || (!Application.isFocused) || !OceanMainCamera._instace.hasWorkingDevice || ResourceMgr._Instance.IsHockeyShow)
		{
			return;
		}
		// GetObjects clears and refills both lists and resets m_obj on each call. A nonzero result
		// skips the frame, again without removing anything.
		int ret = m_magicTableInterface.GetObjects(ref m_lTags, ref m_lBigPoints, ref m_obj);
		if (ret != 0) 
		{
			return;
		}

		// curIds collects this frame's ids for ClearGrassPoints. It stays null with a count of 0
		// outside the main ocean scene or when no big point is detected, which makes
		// ClearGrassPoints drop every tracked object.
		int curGrassCount = 0;
		int[] curIds = null;
		if (FrameStateMgr._Instance.IsMainOceanScene && null != m_lBigPoints && m_lBigPoints.Count > 0) {
			curGrassCount = m_lBigPoints.Count;
			curIds = new int[curGrassCount];
			for (int i = 0; i < curGrassCount; i++) 
			{
				ObjectDetail bigPoint = m_lBigPoints[i];
				ObjectType type = (ObjectType)bigPoint.type;
				// Normalized coordinates are scaled to pixels with cy flipped, so cy 0 maps to the
				// top edge: cx 0.25, cy 0.1 on 1920x1080 gives (480, 972).
				Vector2 pos = new Vector2(bigPoint.cx * Screen.width, (1.0f - bigPoint.cy) * Screen.height);
				int id = bigPoint.id;
				switch (type)
				{
				case ObjectType.BOTTLE_0:
				case ObjectType.BOTTLE_1:
					// Only the first bottle claims the special model. Later bottles still trigger
					// animation, but under the first bottle's id and type.
					if(!hasSpecialModel)
					{
						hasSpecialModel = true;
						if(!grassId.Contains(id))
						{
							grassId.Add(id);
						}
						specialModelId = id;
						specialObjectType = type;
					}
					if(bigPoint.status != 2) curIds[i] = id;
					ResourceMgr._Instance.LoadAllAniamtion(pos, specialModelId, specialObjectType);
					
					break;
				case ObjectType.SMARTPHONE:
					hasBigPoint = true;
					
					if(!grassId.Contains(id))
					{
						grassId.Add(id);
					}
					
					// When an id that held the bottle effect is now reported as a phone, the
					// effect is removed so the special-model state follows the latest type.
					if(hasSpecialModel && id == specialModelId)
					{
						Debug.Log("酒瓶这一帧unkown了删除了，移除酒瓶特效： id "+id);
						ResourceMgr._Instance.RemoveCarEffect();
						hasSpecialModel = false;
					}
					
					if(bigPoint.status != 2) curIds[i] = id;
					
					// The ripple follows the phone, with its normalized width and height scaled to
					// pixels.
					LordeTra.Phone.Boot.me.rippleEffect.onTouchMove(id,bigPoint.w*Screen.width,bigPoint.h*Screen.height,pos );
					break;
				case ObjectType.JUICE_0:
				case ObjectType.JUICE_1:
				case ObjectType.NORMAL_CUP_PQ:
				case ObjectType.NORMAL_CUP_0:
				case ObjectType.SHUIJIN:
				case ObjectType.UNKNOWN:
					Debug.Log(" Big id: "+id +" Pos: "+pos +"   type: "+type);
					hasBigPoint = true;
					
					if(!grassId.Contains(id))
					{
						grassId.Add(id);
					}

					if(hasSpecialModel && id == specialModelId)
					{
						Debug.Log("酒瓶这一帧unkown了删除了，移除酒瓶特效： id "+id);
						ResourceMgr._Instance.RemoveCarEffect();
						hasSpecialModel = false;
					}

					// Ends any ripple that was started for this id while it was detected as a
					// phone.
					LordeTra.Phone.Boot.me.rippleEffect.onTouchUp(id);
					if(bigPoint.status != 2) curIds[i] = id;

					ResourceMgr._Instance.LoadAllAniamtion(pos, id ,type);
					break;
				}
			}
		}
		// This runs even when nothing was detected, so a count of 0 clears every tracked object.
		ClearGrassPoints(curIds,curGrassCount);
		if (null != m_lTags) {
			int tagCount = m_lTags.Count;
			// Tag types act as identities, so two tags of one type in a frame share a single
			// tagTypes entry.
			int[] curTagTypeIds = new int[tagCount];
			for( int i = 0; i < tagCount; i++)
			{
				TagDetail tDetail = m_lTags[i];
				DeskTagMgr.TagType type = (DeskTagMgr.TagType)tDetail.type;
				Vector2 pos = new Vector2(tDetail.cx * Screen.width, (1.0f - tDetail.cy) * Screen.height);
				int status = tDetail.status;
				curTagTypeIds[i] = tDetail.type;
				if (status != 2) {
					DeskTagMgr._Instance.LoadOneTag(type, pos);
					// A paddle tag (its type has a TagPro.xml entry) shows its menu as a cup does, under
					// the effect id -1 - type, which no object uses.
					if (PQNormalEffectMgr._Instance.tagProConfigs != null && PQNormalEffectMgr._Instance.tagProConfigs.ContainsKey(tDetail.type))
						PQNormalEffectMgr._Instance.LoadEffect(PQNormalEffectMgr.NormalEffectType.NormalCup, -1 - tDetail.type, pos, tDetail.type);
					if(!tagTypes.Contains(curTagTypeIds[i]))
					{
						tagTypes.Add(curTagTypeIds[i]);
					}
				}
				else{
					// A status-2 tag is removed only if it was shown before; its menu effect under
					// -1 - type goes with it.
					if(tagTypes.Contains(curTagTypeIds[i]))
					{
						LordeTra.LogShow.log  = "移除事件 移除tag: "+ type;
						DeskTagMgr._Instance.RemoveTag(type);
						PQNormalEffectMgr._Instance.RemoveEffect(-1 - tDetail.type);
						tagTypes.Remove(curTagTypeIds[i]);
					}
				}
			}
			// This pass removes shown types that are absent from this frame, and i-- after
			// RemoveAt revisits the shifted slot. Example: tagTypes [3,5,7] with current [5]
			// removes 3, rechecks index 0 (now 5, kept), then removes 7.
			for(int i =0 ; i< tagTypes.Count;i++)
			{
				int tagCurType = tagTypes[i];
				bool flag = false;
				for(int j = 0;j<curTagTypeIds.Length;j++)
				{
					if(tagCurType == curTagTypeIds[j])
					{
						flag = true;
						break;
					}
				}
				if(!flag)
				{
					LordeTra.LogShow.log  = "删除不存在的type， 解决丢帧问题 移除tag: "+ tagCurType;
					tagTypes.RemoveAt(i);
					i--;
					DeskTagMgr._Instance.RemoveTag((DeskTagMgr.TagType)tagCurType);
					PQNormalEffectMgr._Instance.RemoveEffect(-1 - tagCurType);
				}

			}
			
		}

		// 小车领航
		if (!hasSpecialModel) {
			// Car guidance runs only while no bottle holds the special model. m_obj holds the last
			// car reported this frame, or the UNKNOWN type if there was none.
			if ((m_obj.type == (int)ObjectType.CAR_0 || m_obj.type == (int)ObjectType.CAR_1)) {
				Vector2 pos = new Vector2 (m_obj.cx * Screen.width, (1.0f - m_obj.cy) * Screen.height);
				ResourceMgr._Instance.LoadAllAniamtion (pos, m_obj.id, (ObjectType)m_obj.type);
				hasCarModel = true;
				carModelId = m_obj.id;
				LordeTra.LogShow.log += " carType: " + m_obj.type  +" Pos" + pos;
			} else  
			if (hasCarModel && (m_obj.type == (int)ObjectType.UNKNOWN)) {
				ResourceMgr._Instance.RemoveCarEffect ();
				hasCarModel = false;
			}
		}
	
	}
	
	/// <summary>
	/// 当接收到新的识别数据的时候,看现在有没有保存的玻璃,没有保存的就卸载掉.
	/// 玻璃只有一帧丢失的时候，
	/// </summary>
	private void ClearGrassPoints(int[] curIds = null,int curSize = 0)
	{
		// Removes each tracked id that is absent from curIds[0..curSize) and notifies ResourceMgr,
		// with i-- keeping the scan aligned after RemoveAt. Example: grassId [4,9] with curIds [9]
		// removes 4 and keeps 9.
		if(curSize >0)
		{
			int preId ;
			for(int i = 0; i < grassId.Count;i++)
			{
				preId = grassId[i];
				bool hasInCur = false;
				for(int j = 0; j < curSize;j++)
				{
					if(preId == curIds[j])
					{
						hasInCur = true;
						break;
					}
				}
				if(!hasInCur)
				{
					grassId.RemoveAt(i);i--;
					ResourceMgr._Instance.UpdateGrassRemove(preId );
					if(hasSpecialModel && preId == specialModelId)
					{
						Debug.Log("酒瓶的id这一帧被删除了，移除酒瓶特效： id "+preId);
						ResourceMgr._Instance.RemoveCarEffect();
						hasSpecialModel = false;
					}
				}
			}
		}
		else
		{

			hasBigPoint = false;
			// i++ and i-- cancel out, so each pass reads and removes index 0 until the list is
			// empty.
			for(int i=0; i< grassId.Count;i++,i--)
			{
				int id = grassId[i];
				ResourceMgr._Instance.UpdateGrassRemove(id);
				grassId.Remove(id);
			}
			if(hasSpecialModel)
			{
				Debug.Log("一个大点都没有了，移除酒瓶特效");
				ResourceMgr._Instance.RemoveCarEffect();
				hasSpecialModel = false;
			}
		}
	}
   	
	// 客户端启动另外的Android APP，由smartTable计算
	public void StartLanchApp(int index)
	{
		// Each call looks up the current Unity activity and invokes its Java StartLanchApp with
		// the index, so it needs the Android player.
		_androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_androidJavaObject = _androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
		//参数：下标索引，对应缓存的程序列表
		_androidJavaObject.Call("StartLanchApp", index);
	}
	
	/// <summary>
	/// The name is handed to the shell to open. Disposing the Process object frees only the handle;
	/// it does not end the started program.
	/// </summary>
	public void StartLanchApp(string packageName)
	{
		Process p = new Process();
		p.StartInfo.UseShellExecute = true;
		p.StartInfo.FileName = packageName;
		p.Start();
		p.Dispose();
	}
	//保存下载的pdf icon到安卓目录下
	public void SetAndroidSavePath()
	{
		_androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_androidJavaObject = _androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
		
		// Hands the Java side the BottomIcons folder under persistentDataPath.
		_androidJavaObject.Call("SetSavePath", Application.persistentDataPath+"/BottomIcons");
	}
	// 新的alert接口
	public void SetOneMessageToToast(AlertManager.AlertType alertType, string title, string content, RectTransform rectTransform = null)
	{
		var info = new AlertManager.NoticeInfo(alertType, title, content, rectTransform);
		AlertManager._Instance.CreateOneAlert(info);
	}

	public void SetOneMessageToToast(AlertManager.AlertType alertType, string title, string content, Transform transform)
	{
		// The cast uses as, so a Transform that is not a RectTransform passes null, the same as
		// the other overload's default.
		var info = new AlertManager.NoticeInfo(alertType, title, content, transform as RectTransform);
		AlertManager._Instance.CreateOneAlert(info);
	}
	
	public void BroastMessage(string msg)
	{
		_androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_androidJavaObject = _androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
		_androidJavaObject.Call("BroadcastMessage", msg);
	}

	public void ReleaseByMan()
	{
		if(m_magicTableInterface != null)
		{
			m_magicTableInterface.Release();
			FrameStateMgr._Instance.SetSdkToolStatus(false);
			// Clearing the field lets Update build a fresh wrapper once canInitSdkTool allows it.
			m_magicTableInterface = null;
		}
		UnRegisterTouch();
	}
	
	/// <summary>
	/// The finalizer repeats the release but leaves FrameStateMgr's SDK status untouched.
	/// </summary>
	~InputManager()
	{
		if(m_magicTableInterface != null)
		{
			m_magicTableInterface.Release();
			m_magicTableInterface = null;
		}
		UnRegisterTouch();
	}



	
	#region TouchScript

	private void RegisterTouch()
	{
		// With no TouchManager present at Init, no handlers are attached and no PQTouch events are
		// ever raised.
		if (TouchManager.Instance == null) return;
		
		TouchManager.Instance.PointersAdded += pointersAddedHandler;
		TouchManager.Instance.PointersRemoved += pointersRemovedHandler;
		TouchManager.Instance.PointersUpdated += pointersUpdatedHandler;
		TouchManager.Instance.PointersCancelled += pointersCancelledHandler;

	}
	private void UnRegisterTouch()
	{
		if (TouchManager.Instance == null)
			return;
		
		TouchManager.Instance.PointersAdded -= pointersAddedHandler;
		TouchManager.Instance.PointersRemoved -= pointersRemovedHandler;
		TouchManager.Instance.PointersUpdated -= pointersUpdatedHandler;
		TouchManager.Instance.PointersCancelled -= pointersCancelledHandler;

	}

	/// <summary>
	/// Live touches keyed by pointer id. Entries are added on pointer add and removed on remove or
	/// cancel, so touchCount is the number of fingers down.
	/// </summary>
	private Dictionary<int, PQTouch> PQTouches = new Dictionary<int, PQTouch>();

	private void pointersAddedHandler (object sender, PointerEventArgs e)
	{
		int cnt = e.Pointers.Count;
		for (int i = 0; i < cnt; i++)
		{
			var p = e.Pointers[i];;
			// Only touch pointers count; mouse and pen pointers are skipped.
			if (p.Type != Pointer.PointerType.Touch)
				continue;

			var t = new PQTouch();
			t.id = p.Id;
			t.position = p.Position;
			t.Inter_Phase = PQTouchState.Begin;
			
			// Dictionary.Add throws on an id that is already present, so a pointer id must be
			// removed before it is reused.
			PQTouches.Add(p.Id, t);
			// Ship updates are held back while the settings panel is open, but PQTouch events
			// still fire.
			if (!GlobalSettingMgr.instance.isSettingOpened){
				ResourceMgr._Instance.UpdateShipInfoByFingerId(p.Id, p.Position);
			}
			if (TouchesAdded != null) {
				TouchesAdded(this, new PQTouchEventArgs(t));
			}
		}
	}
	
	private void pointersRemovedHandler (object sender, PointerEventArgs e)
	{
		int cnt = e.Pointers.Count;
		for (int i = 0; i < cnt; i++)
		{
			var p = e.Pointers[i];;
			if (p.Type != Pointer.PointerType.Touch)
				continue;

			if(PQTouches.ContainsKey(p.Id))
			{
				var t = PQTouches[p.Id];
				//取出TouchState 的end状态给t
				t.Inter_Phase = PQTouchState.End;
				PQTouches[p.Id] = t;
				PQTouches.Remove(p.Id);
				if (TouchesRemoved != null) {
					TouchesRemoved(this, new PQTouchEventArgs(t));
				}
			}
			// NotifyMoveFinger runs for every removed touch pointer, including one that was never
			// in PQTouches.
			ResourceMgr._Instance.NotifyMoveFinger(p.Id);
		}
	}
	
	private void pointersUpdatedHandler (object sender, PointerEventArgs e)
	{
		int cnt = e.Pointers.Count;
		for (int i = 0; i < cnt; i++)
		{
			var p = e.Pointers[i];;
			if (p.Type != Pointer.PointerType.Touch)
				continue;

			if(PQTouches.ContainsKey(p.Id))
			{
				var t = PQTouches[p.Id];
				t.Inter_Phase = PQTouchState.Updated;
				t.position = p.Position;
				PQTouches[p.Id] = t;
				if (TouchesUpdated != null) {
					TouchesUpdated(this, new PQTouchEventArgs(t));
				}
			}
			// Unlike the event above, this ship update also runs for pointer ids that are not in
			// PQTouches.
			if (!GlobalSettingMgr.instance.isSettingOpened){
				ResourceMgr._Instance.UpdateShipInfoByFingerId(p.Id, p.Position);
			}
		}
	}
	
	private void pointersCancelledHandler(object sender, PointerEventArgs e)
	{
		// A cancel is handled exactly like a removal.
		pointersRemovedHandler(sender, e);
	}

	public event EventHandler<PQTouchEventArgs> TouchesAdded;
	public event EventHandler<PQTouchEventArgs> TouchesUpdated;
	public event EventHandler<PQTouchEventArgs> TouchesRemoved;
	
	public int touchCount
	{
		get{
			return PQTouches.Count;
		}
	}
	/// <summary>
	/// For an unknown id it returns the default PQTouch, because TryGetValue sets val to its
	/// default.
	/// </summary>
	public PQTouch GetTouch(int touchId)
	{
		PQTouch val;
		if(PQTouches.TryGetValue(touchId, out val))
		{
			return val;
		}
		return val;
	}

	private bool _leftMouseBtnDown = false;
	private bool _rightMouseBtnDown = false;
	private float _preClickTime = -1;

	public bool leftMouseBtnDown
	{
		get {
			return _leftMouseBtnDown;
		}
	}
	public bool rightMouseBtnDown{
		get {
			return _rightMouseBtnDown;
		}
	}
	/// <summary>
	/// Object ids shown in earlier frames; ClearGrassPoints compares them against the current
	/// frame.
	/// </summary>
	private List<int> grassId = new List<int>();
	/// <summary>
	/// Tag types currently shown, kept so that missing types can be removed.
	/// </summary>
	private List<int> tagTypes = new List<int>();
	/// <summary>
	/// Type of the bottle that holds the special model, reused for later bottle animations.
	/// </summary>
	private ObjectType specialObjectType = ObjectType.UNKNOWN;
	#endregion
	
}
