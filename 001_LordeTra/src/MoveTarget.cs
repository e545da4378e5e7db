/*
 * Moves one ship as a ShipTarget. With no touch, the ship turns toward a target over four seconds,
 * moves there at a fixed speed with iTween, then picks a new random point in view. While its
 * TouchInfo reports a touch, the tweens stop and the ship steers each frame toward the touch
 * point. ExecType steps NONE, START (turning), END (moving), then NONE again, where Update
 * restarts the cycle. Each tween sends an End message to the ship's GameObject on completion, and
 * the steps depend on End running after each tween.
 */
using UnityEngine;

public class MoveTarget : ShipTarget {

	public float _Time
	{
		get{return _time;}
		set{_time = value;}	
	}
	public float _Speed
	{
		get{return _speed;}
		set{_speed = value;}
	}

	/// <summary>
	/// Speed in world units per second, used for both the move tween and touch steering.
	/// </summary>
	private float _MoveSpeed = 5.0f;

	private float _time;
	private float _speed;
	private Vector3 _CurPosition;
	private Vector3 _TargetPosition;//目标位置

	private float _endTime;

	public MoveTarget (ResourceMgr.TouchInfo shipInfo)
	{
		_TransformType	= TransformType.MOVE;
		_ShipInfo		= shipInfo;

		_ExecType		= ExecType.NONE;	
	}
	private bool _stopTween;
	public override void Start ()
	{
		if(_ShipInfo == null ) return;
		// Only an idle target starts, so a move in progress is never restarted.
		if(_ExecType != ExecType.NONE) return; 

		_CurPosition		= _ShipInfo._ship.position;
		_TargetPosition = GetRandomTargetPos();

		_ExecType			= ExecType.START;
		_endTime = Time.realtimeSinceStartup;
		Rotate();
	}

	public void Start (Vector3 target)
	{
		if(_ShipInfo == null ) return;
		if(_ExecType != ExecType.NONE) return; 

		_CurPosition		= _ShipInfo._ship.position;
		_TargetPosition = target;

		_ExecType			= ExecType.START;
		_endTime = Time.realtimeSinceStartup;
		Rotate();
	}

	Camera _camera;
	/// <summary>
	/// Camera of the Canvas that parents the ship, looked up once; screen points become world
	/// points through it at depth 100.
	/// </summary>
	Camera shipCamera{
		get{
			if(_camera == null)
			{
				_camera = _ShipInfo._ship.parent.GetComponent<Canvas>().worldCamera;
			}
			return _camera;
		}
	}

	public override void End ()
	{
		// The End after turning starts the move tween; the End after moving returns to NONE so
		// Update picks a new target.
		_endTime = Time.realtimeSinceStartup;
		if(_ExecType != ExecType.END ){
			_CurPosition = _ShipInfo._ship.position;
			MoveTo(_TargetPosition);
		}else 
			_ExecType = ExecType.NONE;
	}

	private void Rotate()
	{
		Vector3 dir = Vector3.Normalize(_TargetPosition - _CurPosition);
		// The ship's forward is -x, so rotating from -right gives the z angle that points it at
		// the target.
		Quaternion dirF	= Quaternion.FromToRotation (Vector3.Normalize(-Vector3.right), dir);

		iTween.RotateTo (_ShipInfo._ship.gameObject, iTween.Hash ("z", dirF.eulerAngles.z, 
		                                                         "easeType", iTween.EaseType.linear,
		                                                         "time", 4.0f,
		                                                         "oncomplete", "End",
		                                                         "oncompletetarget", _ShipInfo._ship.gameObject));
	}
	private void MoveTo(Vector3 target)
	{
		Vector3 dir = Vector3.Normalize(target - _CurPosition);
		Quaternion dirF	= Quaternion.FromToRotation (Vector3.Normalize(-Vector3.right), dir);
		Vector3 z = new Vector3 (0, 0, dirF.eulerAngles.z);
		iTween.MoveTo (_ShipInfo._ship.gameObject, iTween.Hash ("position", target, 
		                                                        "speed", _MoveSpeed, 
		                                                         "easeType", iTween.EaseType.linear,
		                                                         "oncomplete", "End",
		                                                         "oncompletetarget", _ShipInfo._ship.gameObject));
		_ExecType = ExecType.END;
	}
	public override void Update ()
	{
		if (_ExecType == ExecType.PAUSE)
			return;

		if(_ShipInfo.IsTouch)
		{
			
			// Tweens are stopped once per touch, and _stopTween is cleared when the touch ends.
			if(!_stopTween)
			{
				iTween.Stop(_ShipInfo._ship.gameObject);
				_ExecType = ExecType.NONE;
				_stopTween = true;
			}

			Vector3 screenTouchPos = _ShipInfo.TouchPosition;
			screenTouchPos.z = 100;
			_TargetPosition = shipCamera.ScreenToWorldPoint(screenTouchPos);

			// Within one world unit the ship stops steering; Start is not called while the touch
			// lasts.
			if(Vector3.Distance(_ShipInfo._ship.position ,_TargetPosition) < 1){_ExecType = ExecType.NONE;
				return;}
			// Moves forward along its own -x and turns toward the target at 4 × deltaTime.
			// Resetting to Euler z drops any x/y tilt from the Slerp.
			_ShipInfo._ship.Translate(-Vector3.right * _MoveSpeed * Time.deltaTime);
			
			Vector3 dir = Vector3.Normalize(_TargetPosition - _ShipInfo._ship.position);
			Quaternion dirF	= Quaternion.FromToRotation (-Vector3.right, dir);
			_ShipInfo._ship.rotation = Quaternion.Slerp(_ShipInfo._ship.rotation, dirF, Time.deltaTime * 4.0f);
			_ShipInfo._ship.rotation = Quaternion.Euler(0, 0 , _ShipInfo._ship.eulerAngles.z);
		}else{
			_stopTween = false;
			// After release, an idle ship starts a new random move.
			if (_ExecType == ExecType.NONE ) //finished move
				Start();
		}
		
	}
	
	private Vector3 GetRandomTargetPos()
	{
		if(_ShipInfo.IsTouch)
		{
			return _ShipInfo.TouchPosition;
		}
		
		// A random on-screen point is placed at depth 100 and converted to world space.
		Vector3 pos = CameraViewManager._Instance.GetRangdomValueInView();
		pos.z = 100;
		pos = shipCamera.ScreenToWorldPoint(pos);

		return pos;
	}


	public override void Pause ()
	{
		base.Pause();

		// Update returns early while ExecType is PAUSE.
		iTween.Stop(_ShipInfo._ship.gameObject);
	}
	
	public override void Restart ()
	{
		base.Restart();
	}

}
