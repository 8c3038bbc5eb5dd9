using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerCombatArea : DataMultiLinker<DataContainerCombatArea>
    {
        /// <summary>
        /// The area picked for the current combat, set when the combat is requested.
        /// </summary>
        public static DataContainerCombatArea selectedArea;

        /// <summary>
        /// The channels of an area's level content, each read from its own file in the area's level folder.
        /// </summary>
        public static readonly List<Area.LevelContentChannelInfo> levelChannels = new List<Area.LevelContentChannelInfo>
        {
            new Area.LevelContentChannelInfo { alias = "core", loadFromDisk = Area.AreaChannelCore.LoadFromDisk }
        };

        public class Presentation
        {
            public static bool showHierarchy = true;
        }

        /// <summary>
        /// The level data of the selected area; null when no area is selected or its content is not loaded.
        /// </summary>
        public static Area.AreaDataCore GetCurrentLevelDataCore()
        {
            if (selectedArea == null || selectedArea.content == null)
                return null;
            return selectedArea.content.core;
        }
    }
}
