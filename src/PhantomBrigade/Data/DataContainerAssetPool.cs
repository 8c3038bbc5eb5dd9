using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A pool of instances of one effect prefab, loaded from its resource path. Instances are
    /// checked out and returned instead of created and destroyed; when every instance is out and
    /// the limit is reached, the oldest one is reused unless reuse is blocked. Standalone instances
    /// are created apart from the pool and only cleared together. Requests can be throttled: one too
    /// soon after the last and too close to it is dropped.
    /// </summary>
    public class DataContainerAssetPool : DataContainer
    {
        public string path;
        public int countLimit = 16;

        public bool lifetimeUsed;
        public float lifetime = 1f;

        public bool thresholdsActivated;
        public float timeThreshold = 0.1f;
        public float positionThresholdDistSq = 1f;

        [YamlIgnore] public float lastRequestTime = -1000f;
        [YamlIgnore] public Vector3 lastRequestPosition;

        [YamlIgnore] private AssetLinker prefab;
        [YamlIgnore] private readonly Stack<AssetLinker> instancesAvailable = new Stack<AssetLinker> ();
        [YamlIgnore] private readonly List<AssetLinker> instancesActive = new List<AssetLinker> ();
        [YamlIgnore] private readonly List<AssetLinker> instancesStandalone = new List<AssetLinker> ();

        public bool IsInstanceAvailable (bool blockReuse)
        {
            if (instancesAvailable.Count > 0 || instancesActive.Count < countLimit)
                return LoadPrefab () != null;
            return !blockReuse && instancesActive.Count > 0;
        }

        public AssetLinker GetInstance (bool blockReuse)
        {
            AssetLinker instance = null;
            while (instancesAvailable.Count > 0 && instance == null)
                instance = instancesAvailable.Pop ();

            if (instance == null)
            {
                if (instancesActive.Count < countLimit)
                    instance = CreateInstance ();
                else if (!blockReuse && instancesActive.Count > 0)
                {
                    instance = instancesActive[0];
                    instancesActive.RemoveAt (0);
                }
            }

            if (instance == null)
                return null;

            instancesActive.Add (instance);
            instance.gameObject.SetActive (true);
            return instance;
        }

        public AssetLinker GetInstanceStandalone ()
        {
            var instance = CreateInstance ();
            if (instance == null)
                return null;

            instancesStandalone.Add (instance);
            instance.gameObject.SetActive (true);
            return instance;
        }

        /// <summary>
        /// Puts an instance back in the pool, deactivated and, with detach, taken off its parent.
        /// </summary>
        public void ReturnInstance (AssetLinker instance, bool detach = true, bool log = false)
        {
            if (instance == null)
                return;

            if (!instancesActive.Remove (instance))
            {
                if (log)
                    Debug.LogWarning ($"Pool {key} was handed an instance it doesn't hold: {instance.name}");
                return;
            }

            instance.gameObject.SetActive (false);
            if (detach)
                instance.transform.parent = null;
            instancesAvailable.Push (instance);
        }

        public void ReturnAll ()
        {
            for (int i = instancesActive.Count - 1; i >= 0; --i)
                ReturnInstance (instancesActive[i]);
        }

        public void ReturnAllInstanceStandalone ()
        {
            foreach (var instance in instancesStandalone)
            {
                if (instance != null)
                    Object.Destroy (instance.gameObject);
            }
            instancesStandalone.Clear ();
        }

        private AssetLinker LoadPrefab ()
        {
            if (prefab != null || string.IsNullOrEmpty (path))
                return prefab;

            var prefabObject = Resources.Load<GameObject> (path);
            prefab = prefabObject != null ? prefabObject.GetComponent<AssetLinker> () : null;
            if (prefab == null)
                Debug.LogWarning ($"Pool {key} failed to load an asset linker prefab from {path}");
            return prefab;
        }

        private AssetLinker CreateInstance ()
        {
            var source = LoadPrefab ();
            if (source == null)
                return null;

            var instance = Object.Instantiate (source);
            instance.name = key;
            return instance;
        }
    }
}
