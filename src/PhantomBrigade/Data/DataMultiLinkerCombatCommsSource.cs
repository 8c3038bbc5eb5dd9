/*
 * Linker for DataContainerCombatCommsSource that uses the same scenario_comms sector as the comms
 * linker but passes the src_ prefix, not cm_, to the before-export helper.
 */
using System.Collections.Generic;
using FilterMode = UnityEngine.FilterMode;
using TextureWrapMode = UnityEngine.TextureWrapMode;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatCommsSource : DataMultiLinker <DataContainerCombatCommsSource>
    {
        public DataMultiLinkerCombatCommsSource()
        {
            textSectorKeys = new List<string>() { "scenario_comms" };
            // Only the before-export call carries the prefix.
            DataMultiLinkerUtility.RegisterOnTextExport(dataType, () => TextLibraryHelper.OnBeforeTextExport(dataType, "scenario_comms", "src_"), () => TextLibraryHelper.OnAfterTextExport(dataType, "scenario_comms"));
        }
    }
}
