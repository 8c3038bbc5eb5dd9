using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An accessory worn on the front of a pilot's head: its prefab (loaded from its resource
    /// path), the holder it goes on, its colour variants, and the head-top accessories it can't
    /// be worn with.
    /// </summary>
    public class DataContainerPilotAccessoryHeadFront : DataContainer
    {
        public string assetPath;
        public string holderOverride;
        public SortedDictionary<string, DataBlockPilotAccessoryVariant> variants;
        public HashSet<string> accessoriesHeadTopIncompatible;

        [YamlIgnore]
        public GameObject asset;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            asset = !string.IsNullOrEmpty (assetPath) ? Resources.Load<GameObject> (assetPath) : null;
        }
    }
}
