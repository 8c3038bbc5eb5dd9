/*
 * Holds a flat snapshot of a behavior tree: one status per node in traversal order, plus the data
 * blocks of the nodes that have state.
 */
using System.Collections.Generic;

namespace PhantomBrigade.AIOverworld.BT
{
    public class BTFlatStateSummary
    {
        public List<BTStatus> m_statuses = new List<BTStatus>();
        public List<IBTNodeData> m_dataBlocks = new List<IBTNodeData>();
    }
}
