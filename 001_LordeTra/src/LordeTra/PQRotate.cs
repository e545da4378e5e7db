/*
 * Spins the object about its local Z axis, speed degrees per second.
 */
using UnityEngine;

namespace LordeTra
{
    public class PQRotate : MonoBehaviour
    {
        public float speed = 1f;

        private void Update()
        {
            transform.Rotate(Vector3.forward, Time.deltaTime * speed, Space.Self);
        }
    }
}
