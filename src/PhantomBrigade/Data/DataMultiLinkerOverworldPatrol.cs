using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerOverworldPatrol entries (the patrol profiles); it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldPatrol : DataMultiLinker<DataContainerOverworldPatrol>
    {
    }
}
