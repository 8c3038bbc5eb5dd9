using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerUnitStat entries; DataMultiLinkerUnitStats holds the sorted views of the same entries.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitStat : DataMultiLinker<DataContainerUnitStat>
    {
    }
}
