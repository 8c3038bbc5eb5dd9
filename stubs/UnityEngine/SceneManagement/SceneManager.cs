// Stand-in for the engine's scene management: a scene load records the scene, clears replaced scenes' objects (Single mode) and tells sceneLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        internal SceneManager.SceneRecord Record => SceneManager.Find(m_Handle);
        public int handle => m_Handle;
        public string name => Record?.name;
        public string path => Record?.path;
        public int buildIndex => Record?.buildIndex ?? -1;
        public bool isLoaded => Record?.loaded ?? false;
        public bool IsValid() => Record != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in GameObject.s_All)
                if (go && go.transform.parent is null && go.m_Scene.m_Handle == m_Handle) roots.Add(go);
            return roots.ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneRecord { public int handle; public string name, path; public int buildIndex; public bool loaded; }

        static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        static int s_NextHandle;
        static Scene s_Active;
        static Scene s_DontDestroyOnLoad;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static Scene NewScene(string name, bool listed)
        {
            var r = new SceneRecord { handle = ++s_NextHandle, name = name, path = name, buildIndex = -1, loaded = true };
            if (listed) s_Scenes.Add(r);
            else s_Hidden.Add(r);
            return new Scene(r.handle);
        }
        static readonly List<SceneRecord> s_Hidden = new List<SceneRecord>();

        internal static SceneRecord Find(int handle)
        {
            foreach (var r in s_Scenes) if (r.handle == handle) return r;
            foreach (var r in s_Hidden) if (r.handle == handle) return r;
            return null;
        }

        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (s_DontDestroyOnLoad.m_Handle == 0) s_DontDestroyOnLoad = NewScene("DontDestroyOnLoad", false);
                return s_DontDestroyOnLoad;
            }
        }

        public static int sceneCount => s_Scenes.Count;
        public static int sceneCountInBuildSettings => 0;

        public static Scene GetActiveScene()
        {
            if (s_Active.m_Handle == 0) s_Active = NewScene("Main", true);
            return s_Active;
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) return false;
            Scene old = s_Active;
            s_Active = scene;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].handle);
        public static Scene GetSceneByName(string name)
        {
            foreach (var r in s_Scenes) if (r.name == name) return new Scene(r.handle);
            return default;
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var r in s_Scenes) if (r.buildIndex == buildIndex) return new Scene(r.handle);
            return default;
        }
        public static Scene CreateScene(string sceneName) => NewScene(sceneName, true);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex) => Load(null, sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Load(null, sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Load(sceneName, -1, mode);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Load(null, sceneBuildIndex, mode);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static void Load(string name, int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var r in s_Scenes.ToArray()) Unload(new Scene(r.handle));
            Scene scene = NewScene(name ?? ("Scene " + buildIndex), true);
            Find(scene.m_Handle).buildIndex = buildIndex;
            if (mode == LoadSceneMode.Single || s_Active.m_Handle == 0 || !s_Active.isLoaded) SetActiveScene(scene);
            Time.s_LevelLoadTime = Time.timeAsDouble;
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(Scene scene)
        {
            SceneRecord r = scene.Record;
            if (r == null) return;
            foreach (var go in scene.GetRootGameObjects()) Object.DestroyImmediate(go);
            r.loaded = false;
            s_Scenes.Remove(r);
            sceneUnloaded?.Invoke(scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadAsync(scene);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadAsync(GetSceneByBuildIndex(sceneBuildIndex));
        static AsyncOperation UnloadAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            Unload(scene);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go && go.transform.parent is null && scene.IsValid()) go.MarkScene(scene);
        }
    }
}
