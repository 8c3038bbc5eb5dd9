// Stand-in for the pathfinding library's nodes and nearest-node queries: a node keeps its position, walkability, tag and penalty, and names its neighbours.
using System;
using UnityEngine;

namespace Pathfinding
{
    public abstract class GraphNode
    {
        public Vector3 position;

        private bool walkable = true;
        private uint tag;
        private uint penalty;

        public virtual bool Walkable { get => walkable; set => walkable = value; }

        /// <summary>Tag index, 0 to 31, checked against a seeker's traversable tag mask.</summary>
        public virtual uint Tag { get => tag; set => tag = value; }

        /// <summary>Extra cost for entering this node, in the same units as connection costs.</summary>
        public virtual uint Penalty { get => penalty; set => penalty = value; }

        /// <summary>Calls the action for every node this node connects to.</summary>
        public abstract void GetConnections(Action<GraphNode> action);

        /// <summary>Cost of moving from this node to a connected one: a thousand per world unit.</summary>
        public virtual uint GetConnectionCost(GraphNode other)
        {
            return (uint)Mathf.RoundToInt(Vector3.Distance(position, other.position) * 1000f);
        }
    }

    /// <summary>Which nodes a nearest-node query accepts.</summary>
    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool constrainTags = true;
        public int tags = -1;
        /// <summary>When set, nodes further than AstarPath.maxNearestNodeDistance are not accepted.</summary>
        public bool constrainDistance = true;

        public virtual bool Suitable(GraphNode node)
        {
            if (node == null)
                return false;
            if (constrainWalkability && node.Walkable != walkable)
                return false;
            if (constrainTags && ((tags >> (int)node.Tag) & 1) == 0)
                return false;
            return true;
        }
    }

    /// <summary>A graph's answer to a nearest-node query: the nearest node, and the nearest one the constraint accepts.</summary>
    public struct NNInfoInternal
    {
        public GraphNode node;
        public GraphNode constrainedNode;
        public Vector3 clampedPosition;
        public Vector3 constClampedPosition;

        public NNInfoInternal(GraphNode node)
        {
            this.node = node;
            constrainedNode = null;
            clampedPosition = node != null ? node.position : Vector3.zero;
            constClampedPosition = Vector3.zero;
        }
    }

    /// <summary>The answer of AstarPath.GetNearest: the node found (null when none) and the point on it.</summary>
    public struct NNInfo
    {
        public readonly GraphNode node;
        public readonly Vector3 position;

        public NNInfo(GraphNode node, Vector3 position)
        {
            this.node = node;
            this.position = position;
        }
    }
}
