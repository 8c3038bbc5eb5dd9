using PhantomBrigade.AI.Components;
using UnityEngine;

namespace PhantomBrigade.AI.BT {
    // Node class, used as bases for both composite nodes and for specific action/condition links.
    // Usage restrictions:
    //      1) StoreState and RestoreState must be overridden in nodes that can store some information that can persist in between ticks.
    //      2) OnInitialize should be overridden only if the node has some data that can't be initialized in constructor.
    public abstract class BTNode {
        // BT debugging properties
        public BTStatus DebugStatus { get; private set; }
        public (Vector3, Vector3) DebugLine { get; protected set; }
        /// <summary>
        /// Ready and Running are the only statuses that count as not terminated; every other status
        /// listed here ends the node's run.
        /// </summary>
        public bool IsTerminated => m_status == BTStatus.Blocked || m_status == BTStatus.Error || m_status == BTStatus.Success || m_status == BTStatus.Failed;
        public uint LastTickDebugCounter { get; private set; }
        /// <summary>
        /// Shared by every node in every tree, so comparing LastTickDebugCounter values orders
        /// ticks across trees. It is a uint, so after the maximum value it wraps back to zero.
        /// </summary>
        public static uint DebugCounter { get; private set; }
        public static uint IncrementDebugCounter() { return ++DebugCounter; }

        // So you want to override those, and make sure that all data needed to not override current status (if it's been a while since last run) is included in node state data.
        // To keep things clean it may be appropriate to encapsulate all this data a separate struct that can be written to and read from as needed (to reduce memory footprint and
        //   standardize things).
        public abstract void StoreState();
        public abstract void RestoreState();
        public abstract IBTNodeData GetState();
        public abstract bool ApplyState(IBTNodeData p_data);

        // OnInitialize is called on a tick when the status is not Running yet.
        protected virtual void OnInitialize(AIEntity p_myEntity) { }

        // OnUpdate is called every tick and should return the status resulting from the tick.
        protected virtual BTStatus OnUpdate(AIEntity p_myEntity) { return BTStatus.Running; }

        // OnTerminate is called when status is changed from Running to anything else.
        protected virtual void OnTerminate(AIEntity p_myEntity) { }
        public virtual string DebugText => "?" + GetType().Name + "?";

        /// <summary>
        /// Order matters: initialize only when the previous status was not Running, then update,
        /// then terminate as soon as the new status leaves Running. A node that finishes in one
        /// tick gets all three calls within that tick.
        /// </summary>
        public BTStatus Tick(AIEntity p_myEntity) {
            LastTickDebugCounter = IncrementDebugCounter();

            if (m_status != BTStatus.Running) {
                OnInitialize(p_myEntity);
            }

            // DebugStatus tracks the last tick's result. Reset does not clear it, so it can differ
            // from Status.
            DebugStatus = m_status = OnUpdate(p_myEntity);

            if (m_status != BTStatus.Running) {
                OnTerminate(p_myEntity);
            }

            return m_status;
        }
        public string LogMessage { get; protected set; } = "";
        /// <summary>
        /// Messages pile up with newline separators until ClearDebugData runs, which the execution
        /// trace does after recording each node.
        /// </summary>
        public void NodeLog(string message) {
            if (LogMessage.Length > 0) {
                LogMessage += "\n";
            }
            LogMessage += message;
        }
        public void NodeLogLine(Vector3 from, Vector3 to) {
            DebugLine = (from, to);
        }
        public void ClearDebugData() {
            LogMessage = "";
            DebugLine = (Vector3.zero, Vector3.zero);
        }
        /// <summary>
        /// OnTerminate runs only for a node caught mid-run; a node that already finished got it
        /// during its last tick, so it is not called twice.
        /// </summary>
        public void Reset(AIEntity p_myEntity) {
            if (m_status == BTStatus.Running) {
                OnTerminate(p_myEntity);
            }

            m_status = BTStatus.Ready;
        }
        /// <summary>
        /// Only one status snapshot is kept; each call overwrites the last.
        /// </summary>
        protected void StoreStatus() {
            m_storedStatus = m_status;
        }
        protected void RestoreStatus() {
            m_status = m_storedStatus;
        }
        /// <summary>
        /// Sets both the live and debug status without calling OnInitialize or OnTerminate. It is
        /// used when loading a flat state record.
        /// </summary>
        public void ApplyStatus(BTStatus p_status) {
            DebugStatus = m_status = p_status;
        }
        public BTStatus Status => m_status;
        private BTStatus m_storedStatus;
        private BTStatus m_status;
        public string Comment = "";
    }
}
