using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How an overworld entity looks: its visual prefabs and colour overrides.
    /// </summary>
    public class DataBlockOverworldEntityVisual
    {
        public List<DataBlockOverworldEntityVisualPrefab> visualPrefabs;
        public string colorKeyOverrideVision;
    }
}
