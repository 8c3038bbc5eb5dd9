using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerOverworldFactionBranch entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldFactionBranch : DataMultiLinker<DataContainerOverworldFactionBranch>
    {
    }
}
