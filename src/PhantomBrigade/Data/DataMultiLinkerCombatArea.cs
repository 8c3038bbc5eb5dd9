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
