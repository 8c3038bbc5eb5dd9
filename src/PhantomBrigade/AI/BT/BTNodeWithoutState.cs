namespace PhantomBrigade.AI.BT {
    // This is a convenience class that includes template for state-less nodes
    public abstract class BTNodeWithoutState : BTNode {
        /// <summary>
        /// Stateless nodes still save and restore their status, so a tree-wide restore rewinds them
        /// as well.
        /// </summary>
        public override void StoreState() {
            StoreStatus();
        }
        public override void RestoreState() {
            RestoreStatus();
        }
        /// <summary>
        /// Null tells CreateFlatStateRecord to add no data block for this node.
        /// </summary>
        public override IBTNodeData GetState() {
            return null;
        }
        /// <summary>
        /// Returning false keeps the flat-record data index where it is, so the block goes to the
        /// next node that accepts it.
        /// </summary>
        public override bool ApplyState(IBTNodeData p_data) {
            return false;
        }
    }
}
