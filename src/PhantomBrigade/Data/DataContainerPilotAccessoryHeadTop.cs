using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An accessory worn on top of a pilot's head: its prefab (loaded from its resource path), the
    /// holder it goes on, the hair it replaces the pilot's hair with, and its colour variants.
    /// </summary>
    public class DataContainerPilotAccessoryHeadTop : DataContainer
    {
        public string assetPath;
        public string holderOverride;
        public string hairOverride;
        public SortedDictionary<string, DataBlockPilotAccessoryVariant> variants;

        [YamlIgnore]
        public GameObject asset;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            asset = !string.IsNullOrEmpty (assetPath) ? Resources.Load<GameObject> (assetPath) : null;
        }
    }
}
