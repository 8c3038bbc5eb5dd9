// Stand-in for the pathfinding library's graphs: a graph lists its nodes, scans itself and answers nearest-node queries over them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct Progress
    {
        public readonly float progress;
        public readonly string description;

        public Progress(float progress, string description)
        {
            this.progress = progress;
            this.description = description;
        }
    }

    public abstract class NavGraph
    {
        public uint graphIndex;
        public string name;

        /// <summary>Calls the action for every node of the graph.</summary>
        public abstract void GetNodes(Action<GraphNode> action);

        /// <summary>Builds the nodes, reporting progress as it goes.</summary>
        protected abstract IEnumerable<Progress> ScanInternal();

        /// <summary>Rebuilds the graph's nodes, then tells the graph modifiers.</summary>
        public void Scan()
        {
            foreach (Progress _ in ScanInternal())
            {
            }
            GraphModifier.TriggerLatePostScan();
        }

        public virtual NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint)
        {
            return GetNearestForce(position, constraint);
        }

        /// <summary>Linear search over every node: the nearest one, and the nearest one the constraint accepts within the search distance.</summary>
        public virtual NNInfoInternal GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            float maxDistSqr = constraint != null && constraint.constrainDistance && AstarPath.active != null ? AstarPath.active.maxNearestNodeDistanceSqr : float.PositiveInfinity;
            float minDist = float.PositiveInfinity;
            float minConstDist = float.PositiveInfinity;
            GraphNode minNode = null;
            GraphNode minConstNode = null;

            GetNodes(node =>
            {
                float dist = (position - node.position).sqrMagnitude;
                if (dist < minDist)
                {
                    minDist = dist;
                    minNode = node;
                }
                if (dist < minConstDist && dist < maxDistSqr && (constraint == null || constraint.Suitable(node)))
                {
                    minConstDist = dist;
                    minConstNode = node;
                }
            });

            NNInfoInternal info = new NNInfoInternal(minNode);
            info.constrainedNode = minConstNode;
            if (minConstNode != null)
                info.constClampedPosition = minConstNode.position;
            return info;
        }
    }

    public enum GraphUpdateThreading
    {
        UnityThread = 0,
        SeparateThread = 1,
        UnityInit = 2,
        UnityPost = 4,
    }

    /// <summary>A graph whose nodes can be changed inside a region at run time.</summary>
    public interface IUpdatableGraph
    {
        void UpdateArea(GraphUpdateObject o);
        void UpdateAreaInit(GraphUpdateObject o);
        void UpdateAreaPost(GraphUpdateObject o);
        GraphUpdateThreading CanUpdateAsync(GraphUpdateObject o);
    }

    /// <summary>A change to the nodes inside a region: walkability, tag and penalty.</summary>
    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool modifyWalkability;
        public bool setWalkability;
        public bool modifyTag;
        public int setTag;
        public int addPenalty;
        /// <summary>When set, WillUpdateNode records each node before it changes.</summary>
        public bool trackChangedNodes;
        public readonly List<GraphNode> changedNodes = new List<GraphNode>();

        public GraphUpdateObject()
        {
        }

        public GraphUpdateObject(Bounds bounds)
        {
            this.bounds = bounds;
        }

        public virtual void WillUpdateNode(GraphNode node)
        {
            if (trackChangedNodes && node != null)
                changedNodes.Add(node);
        }

        public virtual void Apply(GraphNode node)
        {
            if (node == null)
                return;
            if (addPenalty != 0)
                node.Penalty = (uint)Mathf.Max(0, (int)node.Penalty + addPenalty);
            if (modifyWalkability)
                node.Walkable = setWalkability;
            if (modifyTag)
                node.Tag = (uint)setTag;
        }
    }

    /// <summary>A triangle of a navmesh tile.</summary>
    public class TriangleMeshNode : GraphNode
    {
        public GraphNode[] connections = Array.Empty<GraphNode>();

        public override void GetConnections(Action<GraphNode> action)
        {
            foreach (GraphNode node in connections)
                action(node);
        }
    }

    public class NavmeshTile
    {
        public TriangleMeshNode[] nodes = Array.Empty<TriangleMeshNode>();
    }

    /// <summary>A node of a point graph, joined to the nodes it lists.</summary>
    public class PointNode : GraphNode
    {
        public GraphNode[] connections = Array.Empty<GraphNode>();

        public override void GetConnections(Action<GraphNode> action)
        {
            foreach (GraphNode node in connections)
                action(node);
        }
    }

    /// <summary>A graph of points and their connections, as loaded; a scan keeps them.</summary>
    public class PointGraph : NavGraph
    {
        public PointNode[] nodes = Array.Empty<PointNode>();

        public override void GetNodes(Action<GraphNode> action)
        {
            foreach (PointNode node in nodes)
                action(node);
        }

        protected override IEnumerable<Progress> ScanInternal()
        {
            yield return new Progress(1f, "Done");
        }
    }

    /// <summary>
    /// A navmesh graph built from the scene's geometry. There is no geometry to rasterize headless,
    /// so a scan leaves it with no tiles.
    /// </summary>
    public class RecastGraph : NavGraph
    {
        private NavmeshTile[] tiles = Array.Empty<NavmeshTile>();

        public NavmeshTile[] GetTiles()
        {
            return tiles;
        }

        public override void GetNodes(Action<GraphNode> action)
        {
            foreach (NavmeshTile tile in tiles)
            {
                foreach (TriangleMeshNode node in tile.nodes)
                    action(node);
            }
        }

        protected override IEnumerable<Progress> ScanInternal()
        {
            tiles = Array.Empty<NavmeshTile>();
            yield return new Progress(1f, "Done");
        }
    }
}
