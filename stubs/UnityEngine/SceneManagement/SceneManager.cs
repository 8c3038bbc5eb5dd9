// Stand-in for the engine's scene management: a scene load records the scene, clears replaced scenes' objects (Single mode) and tells sceneLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public string name => SceneManager.NameOf(m_Handle);
        public int handle => m_Handle;
        public bool IsValid() => name != null;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        // Loaded scenes by handle; the DontDestroyOnLoad scene is kept apart from them.
        static readonly Dictionary<int, string> s_Loaded = new Dictionary<int, string>();
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        static int s_NextHandle;
        static Scene s_Active, s_DontDestroyOnLoad;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static string NameOf(int handle) => s_Names.TryGetValue(handle, out var n) ? n : null;

        static Scene NewScene(string name, bool loaded)
        {
            int h = ++s_NextHandle;
            s_Names[h] = name;
            if (loaded) s_Loaded[h] = name;
            return new Scene(h);
        }

        internal static Scene DontDestroyOnLoadScene =>
            s_DontDestroyOnLoad.m_Handle != 0 ? s_DontDestroyOnLoad : (s_DontDestroyOnLoad = NewScene("DontDestroyOnLoad", false));

        public static Scene GetActiveScene() => s_Active.m_Handle != 0 ? s_Active : (s_Active = NewScene("Main", true));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // The load finishes within this call, whereas the engine completes it on the next
            // frame. Any name is accepted here, whereas the engine logs an error for a scene that
            // is not in the build settings.
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.AllSnapshot())
                    if (go && go.transform.parent is null && s_Loaded.ContainsKey(go.m_Scene.m_Handle)) Object.DestroyImmediate(go);
                s_Loaded.Clear();
            }
            Scene scene = NewScene(sceneName, true);
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single || s_Active.m_Handle == 0)
            {
                Scene old = s_Active;
                s_Active = scene;
                activeSceneChanged?.Invoke(old, scene);
            }
        }
    }
}
