using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerSubsystemHardpoint entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerSubsystemHardpoint : DataMultiLinker<DataContainerSubsystemHardpoint>
    {
    }
}
