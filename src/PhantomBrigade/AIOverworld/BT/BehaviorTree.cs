/*
 * Wraps a root node, ticks it, and saves or restores the state of the whole tree. The tree is
 * flattened once into m_unfoldedTree in depth-first pre-order. That list fixes the node order for
 * StoreState, RestoreState, CreateFlatStateRecord and ApplyFlatStateRecord, so a record only fits
 * a tree of the same shape. Each state method calls SafeUnfoldTree first. This builds the list
 * lazily for trees that did not unfold in the constructor, such as those made with the
 * parameterless constructor.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT
{
    [System.Serializable]
    public class BehaviorTree
    {
        /// <summary>
        /// YamlForce includes this private field in YAML serialization, so the whole node hierarchy
        /// is saved and loaded through BTDataUtility.
        /// </summary>
        [YamlForce]
        BTNode m_treeRoot = null;

        public BTNode RootNode => m_treeRoot;

        /// <summary>
        /// Scratch stack shared by every BehaviorTree. It is cleared at the start of each unfold,
        /// so it holds nothing between calls.
        /// </summary>
        static readonly Stack<BTNode> s_processingStack = new Stack<BTNode>();
        List<BTNode> m_unfoldedTree = new List<BTNode>();

        public BehaviorTree() {}

        public BehaviorTree(BTNode p_fromNode)
        {
            m_treeRoot = p_fromNode;
            SafeUnfoldTree();
        }

        public BTStatus Tick(OverworldEntity p_myEntity)
        {
            // A tree without a root returns Error instead of throwing.
            if (m_treeRoot == null)
                return BTStatus.Error;

            return m_treeRoot.Tick(p_myEntity);
        }

        void UnfoldTree()
        {
            m_unfoldedTree.Clear();
            s_processingStack.Clear();
            s_processingStack.Push(m_treeRoot);

            while (s_processingStack.Count > 0)
            {
                BTNode lNode = s_processingStack.Pop();
                m_unfoldedTree.Add(lNode);

                if (lNode is IBTNodeParent lParent)
                {
                    int lNumChildren = lParent.NumChildren;

                    for (int i = 0; i < lNumChildren; ++i)
                    {
                        // Children are pushed from last to first, so child 0 is popped next. For
                        // root R with children A and B, the list is R, A, the subtree of A, then
                        // B.
                        BTNode lChild = lParent.GetChild((lNumChildren - 1) - i);
                        s_processingStack.Push(lChild);
                    }
                }
            }
        }

        public void SafeUnfoldTree()
        {
            // The list is built once and reused while it is not empty, so nodes attached after the
            // first unfold are not included.
            if (m_treeRoot != null && m_unfoldedTree.Count <= 0)
            {
                UnfoldTree();
            }
        }

        public void StoreState()
        {
            SafeUnfoldTree();

            foreach (var lNode in m_unfoldedTree)
                lNode.StoreState();
        }

        public void RestoreState()
        {
            SafeUnfoldTree();

            foreach (var lNode in m_unfoldedTree)
                lNode.RestoreState();
        }

        public BTFlatStateSummary CreateFlatStateRecord()
        {
            SafeUnfoldTree();
            var lSummary = new BTFlatStateSummary();
            
            foreach (var lNode in m_unfoldedTree)
            {
                lSummary.m_statuses.Add(lNode.Status);

                var lData = lNode.GetState();

                // Only nodes that return data add a block, so m_dataBlocks can be shorter than
                // m_statuses and has no index per node.
                if (lData != null)
                {
                    lSummary.m_dataBlocks.Add(lData);
                }
            }

            return lSummary;
        }

        public bool ApplyFlatStateRecord(BTFlatStateSummary p_summary)
        {
            if (p_summary == null) return false;
            if (p_summary.m_statuses == null) return false;
            if (p_summary.m_dataBlocks == null) return false;
            
            SafeUnfoldTree();
            int i = 0;
            int j = 0;

            foreach (var lNode in m_unfoldedTree)
            {
                // Fewer stored statuses than nodes means the record does not match this tree.
                // Nodes before this point have already had their statuses applied.
                if (i >= p_summary.m_statuses.Count) return false;

                lNode.ApplyStatus(p_summary.m_statuses[i]);
                ++i;

                // Blocks are used in order. A node that accepts the current block advances j;
                // otherwise the same block is offered to the next node. Example: nodes N0, N1 and
                // N2, blocks [d1], and only N1 has state. N0 rejects d1, N1 takes it, and j
                // becomes 1, which equals the count, so the load succeeds.
                if (j < p_summary.m_dataBlocks.Count)
                {
                    bool lDataApplied = lNode.ApplyState(p_summary.m_dataBlocks[j]);

                    if (lDataApplied)
                        ++j;
                }
            }

            // Loading failed if any of our storage vector was not fully depleted.
            if (j < p_summary.m_dataBlocks.Count || i < p_summary.m_statuses.Count) return false;
            else return true;
        }
    }
}
