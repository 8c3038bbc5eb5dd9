/*
 * Holds a unit's director configuration (node trees plus booting, facing and navigation blocks)
 * and rebuilds the tree metadata on its nodes. UpdateNodeData walks each root in nodes and then
 * recurses through children via UpdateChildNodeData. Each node gets a parent link, a depth, a
 * one-based index and cached hierarchy text. The text is built after the parent link is set,
 * because it walks treeParent links upward. All text building goes through one static
 * StringBuilder shared by every instance. Each call clears it and turns it into a string before
 * returning.
 */
using PhantomBrigade.Functions;
using System.Collections.Generic;
using System.Text;
using Sirenix.OdinInspector;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    // Collection of director-related blocks that lets different systems control the unit
    public class DataBlockUnitCompositeDirector
    {
        /// <summary>
        /// Excluded from YAML, like nodeFiltered below, so it only lives at runtime.
        /// </summary>
        [YamlIgnore]
        public string nodeKey = string.Empty;

        public List<DataBlockUnitDirectorNodeRoot> nodes = new List<DataBlockUnitDirectorNodeRoot>();

        public DataBlockUnitDirectorBooting booting = null;

        public DataBlockUnitDirectorFacing facing = null;

        public DataBlockUnitDirectorNavigation navigation = null;

        [YamlIgnore]
        public DataBlockUnitDirectorNodeRoot nodeFiltered = null;

        // Visualization crap

        static string nameFallback = "...";

        static System.Text.StringBuilder sb = new System.Text.StringBuilder();

        static List<DataBlockUnitDirectorNode> nodesPrinted = new List<DataBlockUnitDirectorNode>();

        /// <summary>
        /// Null entries in nodes and in child lists are skipped, so their subtrees get no metadata.
        /// </summary>
        public void UpdateNodeData()
        {
            if (nodes == null)
                return;

            for (int i = 0, nodesCount = nodes.Count; i < nodesCount; i++)
            {
                DataBlockUnitDirectorNodeRoot node = nodes[i];

                if (node == null)
                    continue;

                // Roots are reset to no parent and depth 1. Their hierarchy text therefore has no
                // ancestor names, and their children read depth 1 to become depth 2.
                node.treeParent = null;
                node.treeDepth = 1;
                node.treeIndex = i + 1;
                node.hierarchyTextCached = GetHierarchyText(node);

                if (node.children == null)
                    continue;

                for (int childIndex = 0, childrenCount = node.children.Count; childIndex < childrenCount; childIndex++)
                {
                    var child = node.children[childIndex];
                    if (child == null)
                        continue;

                    UpdateChildNodeData(child, node, childIndex);
                }
            }
        }

        /// <summary>
        /// Appends each ancestor's name, nearest first, using nameFallback when the name is empty.
        /// It then appends the one-based index and one bar per depth level. Example: a child at
        /// list position 0 under a root named A has depth 2 and index 1, giving "〈 A   1 ||".
        /// </summary>
        private string GetHierarchyText(DataBlockUnitDirectorNode node)
        {
            if (node == null)
                return string.Empty;

            sb.Clear();

            var nodeWalk = node;
            while (nodeWalk.treeParent != null)
            {
                nodeWalk = nodeWalk.treeParent;
                if (nodeWalk != null)
                {
                    sb.Append("〈 ");

                    if (string.IsNullOrEmpty(nodeWalk.name))
                        sb.Append(nameFallback);
                    else
                        sb.Append(nodeWalk.name);
                }
            }

            sb.Append("   ");
            sb.Append(node.treeIndex);
            sb.Append(' ');

            for (int i = 0; i < node.treeDepth; i++)
            {
                sb.Append('|');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds one bar per depth level, then a space and the index; for example, depth 2 and
        /// index 3 give "|| 3".
        /// </summary>
        private string GetIndexText(int treeDepth, int treeIndex)
        {
            sb.Clear();

            for (int i = 0; i < treeDepth; i++)
            {
                sb.Append('|');
            }

            sb.Append(' ');
            sb.Append(treeIndex);

            return sb.ToString();
        }

        /// <summary>
        /// Returns without changes if the node or its parent is null. Recursion goes as deep as the
        /// tree does.
        /// </summary>
        private void UpdateChildNodeData(DataBlockUnitDirectorNode node, DataBlockUnitDirectorNode nodeParent, int index)
        {
            if (node == null)
                return;

            if (nodeParent == null)
                return;

            // The parent is assigned first so that the depth and the hierarchy text below can read
            // it.
            node.treeParent = nodeParent;
            node.treeDepth = nodeParent.treeDepth + 1;
            node.treeIndex = index + 1;
            node.hierarchyTextCached = GetHierarchyText(node);
            // Only nodes reached as children get this notification; UpdateNodeData does not call
            // it on roots.
            node.OnDataChanges();

            if (node.children == null)
                return;

            for (int indexChild = 0, childrenCount = node.children.Count; indexChild < childrenCount; indexChild++)
            {
                var child = node.children[indexChild];
                if (child == null)
                    continue;

                UpdateChildNodeData(child, node, indexChild);
            }
        }
    }
    

}
