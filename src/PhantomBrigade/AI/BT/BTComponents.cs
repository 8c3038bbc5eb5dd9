/*
 * Defines behavior tree node statuses, a debug snapshot of one node's depth, run and current
 * status, tick count and log, and the parent interface through which nodes add and index their
 * children.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace PhantomBrigade.AI.BT
{
    public enum BTStatus
    {
        Ready,
        Running,
        Success,
        Failed,
        Error,
        Blocked,
    }

    public struct BTNodeDebugRecord
    {
        public BTNode m_node;
        public int m_depth;
        public BTStatus m_runStatus;
        public BTStatus m_currentStatus;
        public uint m_tickCounter;
        public string m_log;
    }

    public interface IBTNodeParent
    {
        void AddNode(BTNode p_node);
        bool AreNodesPopulated { get; }
        int NumChildren { get; }
        BTNode GetChild(int p_index);
    }
}
