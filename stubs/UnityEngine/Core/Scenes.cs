// Stand-in for the Unity engine: scene management; scenes are built by code the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static Scene active = new Scene("");
        static int pending = -1;
        static AsyncOperation pendingOp;

        internal static void Register(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }
        internal static void Reset() { scenes.Clear(); active = new Scene(""); pending = -1; pendingOp = null; }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));
        public static void LoadScene(int sceneBuildIndex) { Request(sceneBuildIndex); }
        /// <summary>
        /// The returned operation completes in one step when the next frame applies the load, with
        /// no background progress, unlike Unity, which loads an asynchronous scene over several
        /// frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(IndexOf(sceneName));

        static int IndexOf(string name)
        {
            int i = scenes.FindIndex(s => s.Key == name);
            if (i < 0) i = scenes.FindIndex(s => string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase));
            return i;
        }
        static AsyncOperation Request(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            pending = index;
            return pendingOp = new AsyncOperation();
        }

        // Called at the start of a frame: the scene requested during the previous frame replaces the current one.
        internal static void ApplyPending()
        {
            if (pending < 0) return;
            int index = pending; var op = pendingOp;
            pending = -1; pendingOp = null;
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) Engine.DestroyNow(go);
            active = new Scene(scenes[index].Key);
            try { scenes[index].Value?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            if (op != null) op.m_Done = true;
        }
    }
}
