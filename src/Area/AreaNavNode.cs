using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// A navigation node of the combat area: a place a unit can stand, with the links leading from
    /// it to other nodes by node index.
    /// </summary>
    public class AreaNavNode : GraphNode, IAreaNavNode
    {
        private int pointIndex;
        private int nodeIndex;
        private List<AreaNavLink> links = new List<AreaNavLink>();

        public int GetPointIndex() => pointIndex;
        public int GetNodeIndex() => nodeIndex;
        public Vector3 GetPosition() => position;
        public List<AreaNavLink> GetLinks() => links;
        public void SetPointIndex(int pointIndex) => this.pointIndex = pointIndex;
        public void SetNodeIndex(int nodeIndex) => this.nodeIndex = nodeIndex;
        public void SetPosition(Vector3 position) => this.position = position;
        public void SetLinks(List<AreaNavLink> links) => this.links = links;

        public override void GetConnections(Action<GraphNode> action)
        {
            foreach (var link in links)
            {
                var node = AreaNavUtility.GetNode(link.destinationIndex);
                if (node != null)
                    action(node);
            }
        }

        /// <summary>
        /// The cost of the link's kind of move, from the area settings.
        /// </summary>
        public override uint GetConnectionCost(GraphNode other)
        {
            foreach (var link in links)
            {
                if (AreaNavUtility.GetNode(link.destinationIndex) == other)
                    return AreaNavUtility.GetNodeCost(link.type);
            }
            return base.GetConnectionCost(other);
        }
    }
}
