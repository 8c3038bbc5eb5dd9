/*
 * Linker for DataContainerCombatModifier whose constructor hands dataType and textSectorKeys, by
 * reference, to standard text handling under the scenario_modifiers key.
 */
using FilterMode = UnityEngine.FilterMode;
using TextureWrapMode = UnityEngine.TextureWrapMode;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatModifier : DataMultiLinker <DataContainerCombatModifier>
    {
        public DataMultiLinkerCombatModifier()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling(dataType, ref textSectorKeys, "scenario_modifiers");
        }
    }
}
