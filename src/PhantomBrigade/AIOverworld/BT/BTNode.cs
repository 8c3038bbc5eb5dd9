/*
 * Defines the base node of an overworld behavior tree and two variants that differ in how they
 * keep data. Tick runs each node's lifecycle: it initializes when the node is not already Running,
 * updates to get a status, and terminates once that status is no longer Running. Each node can
 * snapshot and restore its status, and BTNodeWithState can also snapshot and restore a data
 * struct. GetState and ApplyState expose that data so BehaviorTree can build and load flat
 * records. A static counter numbers every tick of every node, for debugging.
 */
using Content.Code.Utility;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT
{
    [TypeHinted]
    public abstract class BTNode
    {
        /// <summary>
        /// Copy of m_status, written by StoreStatus and written back by RestoreStatus.
        /// </summary>
        BTStatus m_storedStatus;
        BTStatus m_status;

        public BTStatus Status => m_status;

        /// <summary>
        /// The most recent debug tick status this node had.
        /// </summary>
        public BTStatus DebugStatus { get; private set; }

        public bool IsTerminated => m_status == BTStatus.Error || m_status == BTStatus.Success ||
                                    m_status == BTStatus.Failed;

        /// <summary>
        /// Tick count when this node last ran.
        /// </summary>
        public uint LastTickDebugCounter { get; private set; } = 0;

        /// <summary>
        /// Tick count of the behavior tree.
        /// </summary>
        public static uint DebugCounter { get; private set; } = 0;

        public static uint IncrementDebugCounter()
        {
            return ++DebugCounter;
        }

        public virtual string DebugText => $"?{GetType().Name}?";

        /// <summary>
        /// Reset back to a fresh state
        /// </summary>
        protected virtual void OnInitialize(OverworldEntity p_myEntity) {}

        /// <summary>
        /// Calculate result of the tick
        /// </summary>
        protected virtual BTStatus OnUpdate(OverworldEntity p_myEntity) { return BTStatus.Running; }

        /// <summary>
        /// Cleanup any used internal state
        /// </summary>
        protected virtual void OnTerminate(OverworldEntity p_myEntity) {}

        public abstract void StoreState();
        public abstract void RestoreState();

        public abstract IBTNodeData GetState();
        public abstract bool ApplyState(IBTNodeData p_data);

        public BTStatus Tick(OverworldEntity p_myEntity)
        {
            // The counter is static and shared by all nodes, so each tick of any node gets a new
            // number. A node whose LastTickDebugCounter is near DebugCounter ran recently.
            LastTickDebugCounter = IncrementDebugCounter();

            // Any status other than Running starts a fresh run. That includes Ready after Reset,
            // and Success or Failed from the previous run.
            if (m_status != BTStatus.Running)
                OnInitialize(p_myEntity);

            DebugStatus = m_status = OnUpdate(p_myEntity);

            // OnTerminate runs in the same tick the node finishes. Reset then sees a non-Running
            // status and does not call it a second time.
            if (m_status != BTStatus.Running)
                OnTerminate(p_myEntity);

            return m_status;
        }

        public void Reset(OverworldEntity p_myEntity)
        {
            // Only a node that is still Running is terminated here, because finished nodes already
            // ran OnTerminate inside Tick.
            if (m_status == BTStatus.Running)
                OnTerminate(p_myEntity);

            m_status = BTStatus.Ready;
        }

        protected void StoreStatus() { m_storedStatus = m_status; }
        protected void RestoreStatus() { m_status = m_storedStatus; }
        /// <summary>
        /// Sets the live status and the debug status without calling OnInitialize or OnTerminate.
        /// BehaviorTree.ApplyFlatStateRecord uses it to load statuses.
        /// </summary>
        public void ApplyStatus(BTStatus p_status) { DebugStatus = m_status = p_status; }
    }

    /// <summary>
    /// For nodes with no data beyond their status. GetState returns null, so flat records hold no
    /// data block for them. ApplyState returns false, so the block cursor in ApplyFlatStateRecord
    /// does not advance.
    /// </summary>
    public abstract class BTNodeWithoutState : BTNode
    {
        public override void StoreState() { StoreStatus(); }
        public override void RestoreState() { RestoreStatus(); }

        public override IBTNodeData GetState() { return null; }
        public override bool ApplyState(IBTNodeData p_data) { return false; }
    }

    /// <summary>
    /// Keeps node data in a struct, so assigning it to m_storedState copies it by value and gives
    /// an independent snapshot.
    /// </summary>
    public abstract class BTNodeWithState<T> : BTNode
        where T : struct, IBTNodeData
    {
        protected T m_currentState;
        T m_storedState;

        public override void StoreState()
        {
            StoreStatus();
            m_storedState = m_currentState;
        }

        public override void RestoreState()
        {
            RestoreStatus();
            m_currentState = m_storedState;
        }

        public override IBTNodeData GetState() { return m_currentState; }
        public override bool ApplyState(IBTNodeData p_data)
        {
            // Accepts only a block of type T. Any other block is rejected, so the caller can offer
            // it to the next node.
            if (p_data is T)
            {
                T lTypedData = (T)p_data;
                m_currentState = lTypedData;
                return true;
            }

            return false;
        }
    }
}
