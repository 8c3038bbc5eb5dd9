using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerOverworldAction entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldAction : DataMultiLinker<DataContainerOverworldAction>
    {
    }
}
