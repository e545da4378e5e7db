using System;
using UnityEngine;

// Raises clickMeEvent with the screen position of every lifted finger and every released mouse
// click, so a panel can tell a tap outside itself.
public class TouchClickedMeHandler : MonoBehaviour {

	public static event Action<Vector2> clickMeEvent;
	private bool m_mouseDown;

	void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Ended)
			{
				Raise(touch.position);
			}
		}
		bool mouseDown = Input.GetMouseButton(0);
		if (m_mouseDown && !mouseDown)
		{
			Raise(Input.mousePosition);
		}
		m_mouseDown = mouseDown;
	}

	private static void Raise(Vector2 pos)
	{
		Action<Vector2> handler = clickMeEvent;
		if (handler != null)
		{
			handler(pos);
		}
	}
}
