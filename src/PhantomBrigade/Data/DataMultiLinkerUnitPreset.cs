using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitPreset : DataMultiLinker<DataContainerUnitPreset>
    {
        /// <summary>
        /// Descriptions of the units the last combat setup generated, kept for inspection.
        /// </summary>
        public static List<DataBlockUnitDescriptionDebug> unitsGenerated;

        public class Presentation
        {
            public static bool showFilterPreviews = false;
        }
    }
}
