using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The rewards of defeating an overworld entity.
    /// </summary>
    public class DataBlockOverworldEntityRewards
    {
        /// <summary>
        /// Named groups of reward blocks; the triggers name the groups they grant.
        /// </summary>
        public SortedDictionary<string, List<DataBlockOverworldEntityRewardBlock>> blocks;
        public List<DataBlockOverworldEntityRewardTrigger> triggersAfterCombat;
    }
}
