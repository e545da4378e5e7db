// Stand-in for the Unity engine: Camera (Camera.main, screen/world mapping through the camera's transform; nothing rendered).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        // The first enabled camera in an active GameObject tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.FindAll(typeof(Camera)))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float farClipPlane { get; set; } = 1000;
        public float aspect => Screen.height > 0 ? Screen.width / (float)Screen.height : 1;

        // World units per screen pixel at the given distance in front of the camera.
        float UnitsPerPixel(float distance) =>
            (orthographic ? 2 * orthographicSize : 2 * distance * (float)Math.Tan(fieldOfView * Math.PI / 360)) / Math.Max(1, Screen.height);

        // Screen x,y in pixels and z as the distance in front of the camera; the camera looks along its forward axis.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float k = UnitsPerPixel(position.z);
            var local = new Vector3((position.x - Screen.width / 2f) * k, (position.y - Screen.height / 2f) * k, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float k = UnitsPerPixel(local.z);
            if (k == 0) k = 1;
            return new Vector3(local.x / k + Screen.width / 2f, local.y / k + Screen.height / 2f, local.z);
        }
    }
}
