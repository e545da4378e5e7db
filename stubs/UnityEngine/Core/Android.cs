// Stand-in for the Unity engine: the Android Java bridge, which has no Java VM behind it off Android.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal static Exception NoJava() => new Exception("JNI: no Java VM; the Android bridge only works on Android.");
        protected AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args) { throw NoJava(); }
        public void Call(string methodName, params object[] args) { throw NoJava(); }
        public void CallStatic(string methodName, params object[] args) { throw NoJava(); }
        public T GetStatic<T>(string fieldName) { throw NoJava(); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoJava(); }
    }
}
