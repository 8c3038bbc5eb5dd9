using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Saved inventory of a persistent entity: resources, workshop charges, parts and subsystems.
    /// supplies is only read from saves of the old format, where supplies were not a resource.
    /// </summary>
    [Serializable]
    public class DataBlockInventory
    {
        public SortedDictionary<string, float> resources;
        public SortedDictionary<string, int> charges;
        public List<DataBlockSavedPart> parts;
        public List<DataBlockSavedSubsystem> subsystems;
        public int supplies;
    }
}
