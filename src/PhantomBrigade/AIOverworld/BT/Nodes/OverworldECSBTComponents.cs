/*
 * Holds per-node runtime state for overworld behavior tree nodes: a move test wait threshold, a
 * repeat iteration count and the last-run sequence child.
 */
using PhantomBrigade.AIOverworld.BT;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    public struct BTState_MoveTest : IBTNodeData
    {
        public float m_waitThreshold;
    }

    public struct BTState_Repeat : IBTNodeData
    {
        public int m_currentIteration;
    }

    public struct BTState_Sequence : IBTNodeData
    {
        public int m_lastRunChild;
    }
}
