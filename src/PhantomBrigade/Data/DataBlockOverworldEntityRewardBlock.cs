using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One reward: resources with their amounts, workshop projects, parts and subsystems.
    /// </summary>
    public class DataBlockOverworldEntityRewardBlock
    {
        public SortedDictionary<string, DataBlockVirtualResource> resources;
        public List<DataBlockVirtualWorkshopProject> projects;
        public List<DataBlockVirtualParts> parts;
        public List<DataBlockVirtualSubsystems> subsystems;
    }
}
