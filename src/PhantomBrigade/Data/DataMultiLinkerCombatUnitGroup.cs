using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Linker for DataContainerCombatUnitGroup entries; it adds nothing to the base linker.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerCombatUnitGroup : DataMultiLinker<DataContainerCombatUnitGroup>
    {
    }
}
