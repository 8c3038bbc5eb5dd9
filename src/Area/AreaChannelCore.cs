using PhantomBrigade.Data;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Area{
    /// <summary>
    /// The core channel of an area's level content: its volume, kept in core.yaml in the area's level folder.
    /// </summary>
    public class AreaChannelCore : ILevelDataChannel{
        public const string filename = "core.yaml";

        public AreaDataCore core;

        /// <summary>
        /// Reads the core from the level folder at path; null, with a warning, when the file is missing or unreadable.
        /// </summary>
        public static ILevelDataChannel LoadFromDisk(DataBlockAreaContent container, string path){
            var core = UtilitiesYAML.LoadDataFromFile<AreaDataCore>(path, filename, true, false);
            return core != null ? new AreaChannelCore { core = core } : null;
        }

        public bool TrySaving(DataBlockAreaContent container, string path){
            if(core == null || string.IsNullOrEmpty(path)) { return false; }
            UtilitiesYAML.SaveDataToFile(path, filename, core, false);
            return true;
        }

        public bool TryApplyingToScene(DataBlockAreaContent container){
            if(container == null || core == null) { return false; }
            container.core = core;
            return true;
        }
    }
}
