using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerOverworldProvinceBlueprint entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldProvinceBlueprint : DataMultiLinker<DataContainerOverworldProvinceBlueprint>
    {
    }
}
