using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerMovementMode entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerMovementMode : DataMultiLinker<DataContainerMovementMode>
    {
    }
}
