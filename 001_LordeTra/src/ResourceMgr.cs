using System.Collections;
using System.Collections.Generic;
using LordeTra;
using UnityEngine;

// Shows and removes the effects of the objects on the table (cups, the bottle, the car), lets
// fingers steer the ships, starts the dolphins one after another and holds the hockey game.
public class ResourceMgr : SingletonClass<ResourceMgr> {

	public class TouchInfo
	{
		public Transform _ship;
		public bool IsTouch;
		public Vector3 TouchPosition;
		public int fingerId = -1;
	}

	// Runs a ship's MoveTarget every frame and passes it iTween's "End" message.
	public class ShipMover : MonoBehaviour
	{
		public MoveTarget target;

		void Update()
		{
			target.Update();
		}

		public void End()
		{
			target.End();
		}
	}

	// Set by the ocean scene.
	public Transform[] ships;
	public DolphinController[] dolphins;
	public float dolphinInterval = 10f;
	public GameObject hockeyGame;

	private List<TouchInfo> m_shipInfos = new List<TouchInfo>();
	private DolphinController[] m_startedDolphins;
	private bool m_hasSpecial;
	private int m_specialId;

	public string cameraConfigPath { get { return Application.streamingAssetsPath + "/camera_library/nps.xml"; } }

	public bool IsHockeyShow { get { return hockeyGame != null && hockeyGame.activeSelf; } }

	public void HideHockey()
	{
		if (hockeyGame != null)
		{
			hockeyGame.SetActive(false);
		}
	}

	// A car (type 4 or 5) shows the car panel, a bottle the picture fan, any other object the cup
	// effect; pos is in screen pixels.
	public void LoadAllAniamtion(Vector2 pos, int id, ObjectType type)
	{
		if (type == ObjectType.CAR_0 || type == ObjectType.CAR_1)
		{
			CarTagMgr carTagMgr = OceanMainCamera._instace.carTagMgr;
			if (carTagMgr)
			{
				carTagMgr.ShowCarEffect();
			}
			return;
		}
		PQNormalEffectMgr.NormalEffectType effectType = PQNormalEffectMgr.NormalEffectType.NormalCup;
		if (type == ObjectType.BOTTLE_0 || type == ObjectType.BOTTLE_1)
		{
			effectType = PQNormalEffectMgr.NormalEffectType.PQ_SJ;
			m_hasSpecial = true;
			m_specialId = id;
		}
		else if (type == ObjectType.NORMAL_CUP_PQ)
		{
			effectType = PQNormalEffectMgr.NormalEffectType.NormalCup_PQ;
		}
		PQNormalEffectMgr._Instance.LoadEffect(effectType, id, pos);
	}

	// Removes the bottle's effect and the car panel.
	public void RemoveCarEffect()
	{
		if (m_hasSpecial)
		{
			m_hasSpecial = false;
			PQNormalEffectMgr._Instance.RemoveEffect(m_specialId);
		}
		CarTagMgr carTagMgr = OceanMainCamera._instace.carTagMgr;
		if (carTagMgr)
		{
			carTagMgr.RemoveCarEffect();
		}
	}

	// A big point left the table: its cup effect goes, and a phone's ripple ends.
	public void UpdateGrassRemove(int id)
	{
		PQNormalEffectMgr._Instance.RemoveEffect(id);
		if (LordeTra.Phone.Boot.me != null) LordeTra.Phone.Boot.me.rippleEffect.onTouchUp(id);
	}

	void Update()
	{
		// The first dolphin of a new scene starts; each dolphin that starts moving starts the next.
		if (dolphins != m_startedDolphins && dolphins != null && dolphins.Length > 0 && dolphins[0])
		{
			m_startedDolphins = dolphins;
			dolphins[0].StartMove(dolphins[0]._Radius, dolphins[0]._MoveType);
		}
		m_shipInfos.RemoveAll(info => info._ship == null);
		if (ships == null)
		{
			return;
		}
		foreach (Transform ship in ships)
		{
			if (ship == null || ship.GetComponent<ShipMover>() != null)
			{
				continue;
			}
			TouchInfo info = new TouchInfo();
			info._ship = ship;
			m_shipInfos.Add(info);
			ship.gameObject.AddComponent<ShipMover>().target = new MoveTarget(info);
		}
	}

	// A finger keeps the ship it took; a new finger takes the first free ship.
	public void UpdateShipInfoByFingerId(int fingerId, Vector2 pos)
	{
		TouchInfo info = m_shipInfos.Find(i => i.IsTouch && i.fingerId == fingerId) ?? m_shipInfos.Find(i => !i.IsTouch);
		if (info == null)
		{
			return;
		}
		info.fingerId = fingerId;
		info.IsTouch = true;
		info.TouchPosition = pos;
	}

	public void NotifyMoveFinger(int fingerId)
	{
		foreach (TouchInfo info in m_shipInfos)
		{
			if (info.IsTouch && info.fingerId == fingerId)
			{
				info.IsTouch = false;
				info.fingerId = -1;
			}
		}
	}

	// Run by a dolphin that starts moving: after the interval the next resting dolphin starts.
	public IEnumerator LoadNextDolphin()
	{
		yield return new WaitForSeconds(dolphinInterval);
		if (dolphins == null)
		{
			yield break;
		}
		foreach (DolphinController dolphin in dolphins)
		{
			if (dolphin && !dolphin._move)
			{
				dolphin.StartMove(dolphin._Radius, dolphin._MoveType);
				yield break;
			}
		}
	}
}
