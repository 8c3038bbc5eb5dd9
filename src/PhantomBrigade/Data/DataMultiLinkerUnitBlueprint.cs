using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerUnitBlueprint entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitBlueprint : DataMultiLinker<DataContainerUnitBlueprint>
    {
    }
}
