using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The province blueprints under the name of the provinces: the same entries as DataMultiLinkerOverworldProvinceBlueprint.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldProvince : DataMultiLinker<DataContainerOverworldProvinceBlueprint>
    {
    }
}
