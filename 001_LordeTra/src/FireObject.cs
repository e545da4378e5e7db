/*
 * Loads the FlyObject particle prefab when it starts. Each frame, it checks touches against the
 * object's position on screen. The first touch within radius pixels is projected 100 units in
 * front of the main camera. A debug line is drawn to that point, and showFlyObject is set.
 */
using UnityEngine;

public class FireObject : MonoBehaviour {

    ParticleSystem fireItem;
    ParticleSystem prefab;
	public float radius = 30f;

    [System.NonSerialized()]
    Vector3 mousePos;

    [System.NonSerialized()]
    Vector3 mouseWorldPos;

    Vector3 pointDir;

    bool showFlyObject;

    Vector3 originEuler;


    // Use this for initialization
    void Start () {
        if (prefab == null)
        {
            prefab = Resources.Load<ParticleSystem>("Prefabs/FlyObject");
        }
    }
	
	// Update is called once per frame
	void Update () {
        // The screen position's depth is dropped here, so distances are measured in screen pixels.
        Vector2 selfPos = Camera.main.WorldToScreenPoint(this.transform.position);
        //检测触点
        foreach (var touch in Input.touches)
        {
            pointDir = touch.position - selfPos;
            // Example: with the object at (400,300), a touch at (420,320) is about 28.3 pixels
            // away, inside the default 30.
            if (pointDir.magnitude <= radius)
            {
                mousePos = touch.position;
                mousePos.z = 100f;
                mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);
                Debug.DrawLine(this.transform.position, mouseWorldPos, new Color(1, 0, 0));

                showFlyObject = true;
                break;
            }
        }
    }
}
