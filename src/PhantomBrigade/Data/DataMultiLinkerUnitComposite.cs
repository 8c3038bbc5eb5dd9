using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerUnitComposite entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitComposite : DataMultiLinker<DataContainerUnitComposite>
    {
    }
}
