/*
 * Declares per-node runtime state for behavior tree nodes as IBTNodeData structs: a repeat
 * iteration counter, the sequence child last run, equipment-use bookkeeping, an idle wait
 * threshold and movement settings.
 */
using Unity.Entities;
using UnityEngine;

namespace PhantomBrigade.AI.BT.Nodes
{
    public struct BTState_Repeat : IBTNodeData
    {
        public int m_currentIteration;
    }

    public struct BTState_Sequence : IBTNodeData
    {
        public int m_lastRunChild;
    }

    public struct BTState_UseEquipment : IBTNodeData
    {
        public uint m_equipmentUseRefUID;
        public bool m_myActionHasBeenCreated;
    }

    public struct BTState_Idle : IBTNodeData
    {
        public float m_waitThreshold;
    }

    /// <summary>
    /// MoveApproach, MoveApproachDestination and MoveStrafe carry identical fields, so each move
    /// node keeps its own blocker mode and success threshold.
    /// </summary>
    public struct BTState_MoveApproach : IBTNodeData
    {
        public bool m_pathAroundBlockersMode;
        public uint m_successThreshold;
    }

    public struct BTState_MoveApproachDestination : IBTNodeData
    {
        public bool m_pathAroundBlockersMode;
        public uint m_successThreshold;
    }

    public struct BTState_MoveStrafe : IBTNodeData
    {
        public bool m_pathAroundBlockersMode;
        public uint m_successThreshold;
    }
}
