/*
 * Flat per-node statuses plus the non-null state blocks, in unfolded tree order.
 */
using System.Collections.Generic;

namespace PhantomBrigade.AI.BT {
    public class BTFlatStateSummary {
        public List<BTStatus> m_statuses = new List<BTStatus>();
        public List<IBTNodeData> m_dataBlocks = new List<IBTNodeData>();
    }
}
