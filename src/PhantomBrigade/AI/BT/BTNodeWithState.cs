/*
 * Gives a node a typed state struct T that is saved and restored together with its status.
 * GetState boxes the current state. ApplyState accepts only a boxed T and returns false otherwise;
 * BehaviorTree.ApplyFlatStateRecord uses that result to decide whether a data block was consumed.
 */
namespace PhantomBrigade.AI.BT {
    // This is a convenience class that includes template for node state handling
    public abstract class BTNodeWithState<T> : BTNode where T : struct, IBTNodeData {
        protected T m_currentState;
        private T m_storedState;

        public override void StoreState() {
            StoreStatus();
            m_storedState = m_currentState;
        }
        public override void RestoreState() {
            RestoreStatus();
            m_currentState = m_storedState;
        }
        public override IBTNodeData GetState() {
            return m_currentState;
        }
        public override bool ApplyState(IBTNodeData p_data) {
            if (p_data is T) {
                var state = (T) p_data;
                m_currentState = state;
                return true;
            } else {
                return false;
            }
        }
    }
}
