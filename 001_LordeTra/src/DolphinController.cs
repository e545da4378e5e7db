/*
 * Moves an object in a circle around parent in the horizontal plane. StartMove runs once until
 * SetDontMove clears _move. It places the object radius units along parent's x at height -5, and
 * it starts the next dolphin loading. Update turns it 20 degrees per second about parent's
 * vertical axis. The turn stops only when _move is false and the type is MoveWithUser.
 */
using UnityEngine;

public class DolphinController : MonoBehaviour {
	public bool _move;
	public Transform parent;
	public float _Radius;
	public enum MoveType{
		MoveWithUser = 1,
		RandomOnTheScene = 2
	}
	public MoveType _MoveType =  MoveType.RandomOnTheScene;
	// Use this for initialization
	void Start () {
	
	}
	public void StartMove(float radius, MoveType type){
		if (_move == false){
			_MoveType = type;
			_Radius = radius;	
			this.transform.position = new Vector3(parent.position.x + radius,-5,parent.position.z);
			StartCoroutine (ResourceMgr._Instance.LoadNextDolphin());
			_move = true;
		}

	}

	public void SetDontMove(){
		_move = false;
	}
	void Update(){
		if (_move == false&&_MoveType == MoveType.MoveWithUser)
			return;
		transform.RotateAround(parent.position, Vector3.up,- Time.deltaTime * 20);

	}
}
