using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerAction entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerAction : DataMultiLinker<DataContainerAction>
    {
    }
}
