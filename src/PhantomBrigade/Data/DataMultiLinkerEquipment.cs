using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The part presets as the equipment library: the same entries as DataMultiLinkerPartPreset.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerEquipment : DataMultiLinker<DataContainerPartPreset>
    {
    }
}
