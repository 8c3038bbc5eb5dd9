using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for the patrol profiles (DataBlockOverworldPatrol entries); it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldPatrol : DataMultiLinker<DataBlockOverworldPatrol>
    {
    }
}
