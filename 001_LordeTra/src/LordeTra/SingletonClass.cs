using UnityEngine;

namespace LordeTra
{
    // One instance of T per app: the existing one in the scene, else a new GameObject named after T
    // that survives scene loads, so the Unity messages of the manager run every frame.
    public class SingletonClass<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static T _Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                    if (s_instance == null)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(go);
                        s_instance = go.AddComponent<T>();
                    }
                }
                return s_instance;
            }
        }
    }
}
