// Stand-in for the Unity engine: the Android Java bridge, which has no Java VM behind it off Android.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal static Exception NoJava() => new Exception("JNI: no Java VM; the Android bridge only works on Android.");
        protected AndroidJavaObject() { }
        public void Call(string methodName, params object[] args) { throw NoJava(); }
        public T GetStatic<T>(string fieldName) { throw NoJava(); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoJava(); }
    }
}
