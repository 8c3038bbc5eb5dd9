using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A pilot look asset of type T, loaded from Resources by path, and the pilot models it fits
    /// (all when none are listed).
    /// </summary>
    public class DataBlockPilotAsset<T> where T : Object
    {
        public string path;
        public HashSet<string> models;

        [YamlIgnore]
        public T asset;

        public bool IsCompatible (string model) => string.IsNullOrEmpty (model) || models == null || models.Count == 0 || models.Contains (model);

        public void Load ()
        {
            asset = !string.IsNullOrEmpty (path) ? Resources.Load<T> (path) : null;
        }
    }
}
