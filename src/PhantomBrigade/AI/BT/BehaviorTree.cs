/*
 * Wraps a root node. Tick forwards to the root, and the state methods work on a pre-order
 * flattened list of all nodes built on first use. StoreState and RestoreState snapshot and roll
 * back every node. CreateFlatStateRecord and ApplyFlatStateRecord export and import statuses and
 * state blocks in that same order, so a record only fits a tree of the same shape. The list is
 * built only while empty, so a change to the tree's structure after the first build is not
 * reflected.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT {
    // This is the highest abstraction level class that simplifies control over the runtime behavior of the BT.
    [Serializable]
    public class BehaviorTree {
        [YamlForce]
        private BTNode m_treeRoot;
        /// <summary>
        /// Flattened pre-order copy of the tree; empty means not built yet.
        /// </summary>
        private List<BTNode> m_unfoldedTree = new List<BTNode>();
        public string Name { get; set; }
        public BTNode RootNode => m_treeRoot;
        /// <summary>
        /// Shared by all trees, so two trees must not be unfolded at the same time.
        /// </summary>
        private static readonly Stack<BTNode> s_processingStack = new Stack<BTNode>();

        /// <summary>
        /// Leaves the root null, so Tick returns Error and the state methods have nothing to build
        /// until a root is set.
        /// </summary>
        public BehaviorTree() { }

        public BehaviorTree(BTNode p_fromNode) {
            m_treeRoot = p_fromNode;
            SafeUnfoldTree();
        }

        public BTStatus Tick(AIEntity p_myEntity) {
            if (m_treeRoot == null) {
                return BTStatus.Error;
            }

            return m_treeRoot.Tick(p_myEntity);
        }

        private void UnfoldTree() {
            m_unfoldedTree.Clear();
            // Since the order of children is reverted and we process the stack, they will end up in the stored array in the right order.
            s_processingStack.Clear();
            s_processingStack.Push(m_treeRoot);

            while (s_processingStack.Count > 0) {
                var node = s_processingStack.Pop();
                m_unfoldedTree.Add(node);

                if (node is IBTNodeParent) {
                    var parent = (IBTNodeParent) node;
                    var childN = parent.NumChildren;

                    for (var i = 0; i < childN; i++) {
                        var child = parent.GetChild(childN - 1 - i);
                        s_processingStack.Push(child);
                    }
                }
            }
        }

        private void SafeUnfoldTree() {
            // Nothing happens with a null root, so the state methods then iterate an empty list.
            if (m_treeRoot != null && m_unfoldedTree.Count <= 0) {
                UnfoldTree();
            }
        }

        public void StoreState() {
            SafeUnfoldTree();
            foreach (var node in m_unfoldedTree) {
                node.StoreState();
            }
        }

        public void RestoreState() {
            SafeUnfoldTree();
            foreach (var node in m_unfoldedTree) {
                node.RestoreState();
            }
        }

        public BTFlatStateSummary CreateFlatStateRecord() {
            SafeUnfoldTree();
            var summary = new BTFlatStateSummary();

            foreach (var node in m_unfoldedTree) {
                // Every node adds a status, but only nodes with non-null state add a data block,
                // so m_dataBlocks is never longer than m_statuses.
                summary.m_statuses.Add(node.Status);
                var data = node.GetState();
                if (data != null) {
                    summary.m_dataBlocks.Add(data);
                }
            }

            return summary;
        }

        public bool ApplyFlatStateRecord(BTFlatStateSummary p_summary) {
            if (p_summary == null || p_summary.m_statuses == null || p_summary.m_dataBlocks == null) {
                return false;
            }
            SafeUnfoldTree();

            var iStatus = 0;
            var iData = 0;
            foreach (var node in m_unfoldedTree) {
                // Returning here leaves the nodes already visited with their new statuses.
                if (iStatus >= p_summary.m_statuses.Count) {
                    return false;
                }
                node.ApplyStatus(p_summary.m_statuses[iStatus]);
                iStatus += 1;

                // A block is consumed only when a node accepts it. For nodes [stateless, stateful,
                // stateless] and one block, the first node rejects it, the second takes it and
                // raises iData to 1, and the third finds no block left.
                if (iData < p_summary.m_dataBlocks.Count && node.ApplyState(p_summary.m_dataBlocks[iData])) {
                    iData += 1;
                }
            }
            // Leftover statuses or blocks mean the record came from a different tree shape, though
            // every status has already been applied.
            if (iData < p_summary.m_dataBlocks.Count || iStatus < p_summary.m_statuses.Count) {
                return false;
            }
            return true;
        }
    }
}
