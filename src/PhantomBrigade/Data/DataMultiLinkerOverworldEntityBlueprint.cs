using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerOverworldEntityBlueprint entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldEntityBlueprint : DataMultiLinker<DataContainerOverworldEntityBlueprint>
    {
    }
}
