/*
 * Names a parent combat area by key. Its hierarchy text is not stored in YAML, and its property
 * returns an empty string unless the presentation's showHierarchy switch is on.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{

    public class DataContainerCombatAreaParent
    {
        public string key;

        [HideInInspector]
        [YamlIgnore]
        public string hierarchy;
        [HideInInspector]
        [YamlIgnore]
        private string hierarchyProperty { get { return DataMultiLinkerCombatArea.Presentation.showHierarchy ? hierarchy : string.Empty; } }
    }
}
