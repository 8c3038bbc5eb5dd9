/*
 * Linker for DataContainerCombatStat whose constructor registers standard text handling under the
 * combat_stats key and passes textSectorKeys by reference.
 */
using FilterMode = UnityEngine.FilterMode;
using TextureWrapMode = UnityEngine.TextureWrapMode;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatStat : DataMultiLinker <DataContainerCombatStat>
    {
        public DataMultiLinkerCombatStat()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling(dataType, ref textSectorKeys, "combat_stats");
        }
    }
}
