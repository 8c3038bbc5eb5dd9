/*
 * Holds runtime state for an area's content. Every field is YAML-ignored, so none of it is saved
 * to or loaded from the data file.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockAreaContent
    {
        [YamlIgnore]
        public string pathLast;
        [YamlIgnore]
        public string memoryLoaded;
        [YamlIgnore]
        public Area.AreaDataCore core;
        [YamlIgnore]
        public Dictionary<string, Area.ILevelDataChannel> channels;

        /// <summary>
        /// Back-reference to the owning container, also hidden from the inspector.
        /// </summary>
        [UnityEngine.HideInInspector]
        [YamlIgnore]
        public DataContainerCombatArea parent;
    }
}
