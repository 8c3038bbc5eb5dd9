/*
 * Builds a navigation graph from the loaded combat area's point grid and answers cost and path
 * queries on it. GetNavigationNodes clears and refills the shared static node list, and each
 * node's index is its position in that list, so GetNode, and through it AreaNavNode's connection
 * and cost methods, resolve links only while that list is unchanged. Nodes are made in a first
 * pass and linked in a second, so a link can point at any node. GetLinksFromNodePath turns a path
 * found on this graph back into the moves between its nodes.
 */
using System.Collections.Generic;
using Pathfinding;
using PhantomBrigade.Data;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// Builds the navigation nodes of the loaded combat area: one on every empty point standing on a
    /// filled one, linked to the standable points around it at the same height (Horizontal straight,
    /// Diagonal across when both sides are open) and one point up or down straight ahead (JumpUp,
    /// JumpDown).
    /// </summary>
    public static class AreaNavUtility
    {
        /// <summary>
        /// Indexed by node index, which every link's destinationIndex refers to; a rebuild replaces
        /// all nodes, so links from an earlier build no longer match.
        /// </summary>
        private static readonly List<AreaNavNode> nodes = new List<AreaNavNode>();

        private static readonly Vector3Int[] directionsStraight = { new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 0, 1), new Vector3Int(0, 0, -1) };
        private static readonly Vector3Int[] directionsDiagonal = { new Vector3Int(1, 0, 1), new Vector3Int(1, 0, -1), new Vector3Int(-1, 0, 1), new Vector3Int(-1, 0, -1) };

        public static AreaNavNode GetNode(int nodeIndex)
        {
            // An index outside the list gives null, which GetConnections skips.
            return nodeIndex >= 0 && nodeIndex < nodes.Count ? nodes[nodeIndex] : null;
        }

        public static void GetNavigationNodes(ref List<IAreaNavNode> output)
        {
            if (output == null)
                output = new List<IAreaNavNode>();
            // Both lists are cleared before the early return, so a missing or empty area leaves an
            // empty graph rather than the previous one.
            output.Clear();
            nodes.Clear();

            var areaManager = CombatSceneHelper.ins != null ? CombatSceneHelper.ins.areaManager : null;
            if (areaManager == null || areaManager.points.Count == 0)
                return;

            var bounds = areaManager.boundsFull;
            // Keyed by point index; points that are not standable have no entry, so AddLink drops
            // links to them.
            var nodeByPoint = new Dictionary<int, AreaNavNode>();
            foreach (var point in areaManager.points)
            {
                if (!IsStandable(areaManager, point.pointPositionIndex))
                    continue;
                var node = new AreaNavNode();
                node.SetPointIndex(point.spotIndex);
                node.SetNodeIndex(nodes.Count);
                // World position is the area's position plus the grid position scaled by the grid
                // size; with a size of 3, point (2,1,3) sits (6,3,9) from the area origin.
                node.SetPosition(areaManager.transform.position + (Vector3)point.pointPositionIndex * Constants.gridSize);
                nodes.Add(node);
                nodeByPoint[point.spotIndex] = node;
            }

            foreach (var node in nodes)
            {
                // GetPointIndex holds the spotIndex, used here as the point's place in the points
                // list.
                var origin = areaManager.points[node.GetPointIndex()].pointPositionIndex;
                var links = new List<AreaNavLink>();
                foreach (var direction in directionsStraight)
                {
                    AddLink(links, nodeByPoint, bounds, origin + direction, AreaNavLinkType.Horizontal);
                    // One cell ahead and one up or down; each becomes a link only if that cell
                    // holds a node.
                    AddLink(links, nodeByPoint, bounds, origin + direction + Vector3Int.up, AreaNavLinkType.JumpUp);
                    AddLink(links, nodeByPoint, bounds, origin + direction + Vector3Int.down, AreaNavLinkType.JumpDown);
                }
                foreach (var direction in directionsDiagonal)
                {
                    var sideA = new Vector3Int(direction.x, 0, 0);
                    var sideB = new Vector3Int(0, 0, direction.z);
                    // For direction (1,0,-1) the side cells are x+1 and z-1 at the same height;
                    // both must be open, so a diagonal never crosses a filled corner.
                    if (IsOpen(areaManager, origin + sideA) && IsOpen(areaManager, origin + sideB))
                        AddLink(links, nodeByPoint, bounds, origin + direction, AreaNavLinkType.Diagonal);
                }
                node.SetLinks(links);
                output.Add(node);
            }
        }

        private static void AddLink(List<AreaNavLink> links, Dictionary<int, AreaNavNode> nodeByPoint, Vector3Int bounds, Vector3Int target, AreaNavLinkType type)
        {
            // Gives -1 for a cell outside the bounds.
            int index = AreaUtility.GetIndexFromInternalPosition(target, bounds);
            if (index >= 0 && nodeByPoint.TryGetValue(index, out var node))
                links.Add(new AreaNavLink(type, node.GetNodeIndex()));
        }

        private static bool IsOpen(AreaManager areaManager, Vector3Int position)
        {
            int index = AreaUtility.GetIndexFromInternalPosition(position, areaManager.boundsFull);
            // A cell outside the bounds counts as not open.
            return index >= 0 && areaManager.points[index].pointState != AreaVolumePointState.Full;
        }

        private static bool IsStandable(AreaManager areaManager, Vector3Int position)
        {
            int below = AreaUtility.GetIndexFromInternalPosition(position + Vector3Int.down, areaManager.boundsFull);
            // A point on the bottom layer has no point below, so it is never standable.
            return IsOpen(areaManager, position) && below >= 0 && areaManager.points[below].pointState == AreaVolumePointState.Full;
        }

        /// <summary>
        /// The cost of one move of the given kind, from the area settings.
        /// </summary>
        public static uint GetNodeCost(AreaNavLinkType type)
        {
            var settings = DataLinker<DataContainerSettingsArea>.data;
            switch (type)
            {
                case AreaNavLinkType.Diagonal: return (uint)settings.diagonalCost;
                case AreaNavLinkType.JumpUp: return (uint)settings.jumpUpCost;
                case AreaNavLinkType.JumpDown: return (uint)settings.jumpDownCost;
                case AreaNavLinkType.JumpOverDrop: return (uint)settings.jumpOverDropCost;
                case AreaNavLinkType.JumpOverClimb: return (uint)settings.jumpOverClimbCost;
                // Horizontal and any kind not listed use the horizontal cost.
                default: return (uint)settings.horizontalCost;
            }
        }

        /// <summary>
        /// The links a found path takes from each of its nodes to the next.
        /// </summary>
        public static List<AreaNavLink> GetLinksFromNodePath(Path path)
        {
            var links = new List<AreaNavLink>();
            GetLinksFromNodePath(path, links);
            return links;
        }

        public static void GetLinksFromNodePath(Path path, List<AreaNavLink> output)
        {
            output.Clear();
            if (path?.path == null)
                return;

            // A path of n nodes gives n-1 links; a single node gives none.
            for (int i = 0; i < path.path.Count - 1; i++)
            {
                var from = path.path[i] as AreaNavNode;
                var to = path.path[i + 1] as AreaNavNode;
                var link = from?.GetLinks().Find(l => to != null && l.destinationIndex == to.GetNodeIndex());
                // The found link is copied; with no matching link, a Horizontal link to the next
                // node is added, or to -1 when that node is not an AreaNavNode.
                output.Add(link != null ? new AreaNavLink(link.type, link.destinationIndex) : new AreaNavLink(AreaNavLinkType.Horizontal, to != null ? to.GetNodeIndex() : -1));
            }
        }
    }
}
