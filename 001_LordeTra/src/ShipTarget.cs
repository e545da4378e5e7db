// A ship's steering task, run each frame by its owner. Pause holds it; Restart lets it begin a new
// cycle, since the tweens that would have ended the paused one were stopped.
public abstract class ShipTarget
{
	public enum TransformType
	{
		MOVE,
	}

	public enum ExecType
	{
		NONE,
		START,
		END,
		PAUSE,
	}

	protected TransformType _TransformType;
	protected ResourceMgr.TouchInfo _ShipInfo;
	protected ExecType _ExecType;

	public abstract void Start();
	public abstract void End();
	public abstract void Update();

	public virtual void Pause()
	{
		_ExecType = ExecType.PAUSE;
	}

	public virtual void Restart()
	{
		if (_ExecType == ExecType.PAUSE)
			_ExecType = ExecType.NONE;
	}
}
