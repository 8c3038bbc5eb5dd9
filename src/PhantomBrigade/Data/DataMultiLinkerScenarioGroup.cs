using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerScenarioGroup entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerScenarioGroup : DataMultiLinker<DataContainerScenarioGroup>
    {
    }
}
