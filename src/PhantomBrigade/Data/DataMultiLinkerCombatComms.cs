/*
 * Linker for DataContainerCombatComms that uses scenario_comms as its only text sector and passes
 * the cm_ prefix to the before-export helper when text is exported.
 */
using System.Collections.Generic;
using FilterMode = UnityEngine.FilterMode;
using TextureWrapMode = UnityEngine.TextureWrapMode;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatComms : DataMultiLinker <DataContainerCombatComms>
    {
        public DataMultiLinkerCombatComms()
        {
            textSectorKeys = new List<string>() { "scenario_comms" };
            // The after-export call gets only the sector key, with no prefix.
            DataMultiLinkerUtility.RegisterOnTextExport(dataType, () => TextLibraryHelper.OnBeforeTextExport(dataType, "scenario_comms", "cm_"), () => TextLibraryHelper.OnAfterTextExport(dataType, "scenario_comms"));
        }
    }
}
