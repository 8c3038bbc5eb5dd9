/*
 * Exposes a flat set of area navigation nodes as a pathfinding graph. A scan copies the nodes
 * gathered by AreaNavUtility into the nodes array, and every query, update and enumeration then
 * walks that array linearly. The static areaNodes list is the buffer the scan fills. Until a scan
 * has run, nodes is null, and GetNodes, UpdateArea and GetNearestForce return early with nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Area;
using UnityEngine;

namespace Pathfinding
{
    public class PhantomNavGraph : NavGraph, IUpdatableGraph
    {
        /// <summary>
        /// Filled by ScanInternal and null until then.
        /// </summary>
        public AreaNavNode[] nodes;

        public int nodeCount
        {
            get
            {
                return nodes.Length;
            }
        }

        /// <summary>
        /// Static, so every instance reuses this one list as its scan buffer.
        /// </summary>
        public static List<IAreaNavNode> areaNodes = new List<IAreaNavNode>();
        
        /// <summary>
        /// Any index outside 0..Length-1, such as -1 or Length, returns null instead of throwing.
        /// </summary>
        public AreaNavNode GetNodeByIndex(int index)
        {
            if (index < 0 || index > nodes.Length-1)
            {
                return null;
            }
            return nodes[index];
        }
        
        /// <summary>
        /// The only condition is that both endpoints are walkable.
        /// </summary>
        public bool IsValidConnection(GraphNode a, GraphNode b)
        {
            if (!a.Walkable || !b.Walkable) return false;

            return true;
        }

        /// <summary>
        /// Graph updates are always applied on the Unity main thread.
        /// </summary>
        public GraphUpdateThreading CanUpdateAsync(GraphUpdateObject o)
        {
            return GraphUpdateThreading.UnityThread;
        }

        public void UpdateAreaInit(GraphUpdateObject o)
        {
            
        }

        public void UpdateArea(GraphUpdateObject guo)
        {
            if (nodes == null)
            {
                return;
            }

            for (int i = 0; i < nodeCount; i++)
            {
                Area.AreaNavNode node = nodes[i];

                // Only nodes whose position, cast to a Vector3, lies inside the update bounds are
                // touched.
                if (guo.bounds.Contains((Vector3)node.position))
                {
                    // Registers the node with the update object before Apply changes it.
                    guo.WillUpdateNode(node);
                    guo.Apply(node);
                }
            }
        }
        
        public override void GetNodes(System.Action<GraphNode> action)
        {
            if (nodes == null)
            {
                return;
            }

            for (int i = 0; i < nodes.Length; i++)
            {
                action(nodes[i]);
            }
        }

        protected override IEnumerable<Progress> ScanInternal()
        {
            // AreaNavUtility refills the ref list, and the array is then sized to its count and
            // filled in the same order.
            AreaNavUtility.GetNavigationNodes(ref areaNodes);
            nodes = new AreaNavNode[areaNodes.Count];
            for (int i = 0, iMax = areaNodes.Count; i < iMax; i++)
            {
                nodes[i] = areaNodes[i] as AreaNavNode;
            }
            // The scan finishes in one step, so it yields a single progress report at 100%.
            yield return new Progress(1f, "Progress");
        }

        /// <summary>
        /// The hint is ignored, so every lookup is a full linear search.
        /// </summary>
        public override NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint)
        {
            return GetNearestForce(position, constraint);
        }

        public override NNInfoInternal GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null)
            {
                return new NNInfoInternal();
            }

            // The squared distance cap applies only when a constraint asks for it; otherwise any
            // distance is allowed.
            float maxDistSqr = constraint != null && constraint.constrainDistance ? AstarPath.active.maxNearestNodeDistanceSqr : float.PositiveInfinity;
            float minDist = float.PositiveInfinity;
            GraphNode minNode = null;
            float minConstDist = float.PositiveInfinity;
            GraphNode minConstNode = null;

            // One pass tracks two winners: the closest node overall, and the closest node that is
            // within the cap and passes the constraint.
            for (int i = 0; i < nodeCount; i++)
            {
                Area.AreaNavNode node = nodes[i];
                float dist = (position - (Vector3)node.position).sqrMagnitude;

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
            }

            NNInfoInternal nn = new NNInfoInternal(minNode);

            nn.constrainedNode = minConstNode;

            // Example: nodes at squared distances 4 and 9, where only the second passes the
            // constraint, give nearest = first and constrainedNode = second. If no node passes,
            // constrainedNode falls back to the overall nearest.
            if (minConstNode != null)
            {
                nn.constClampedPosition = (Vector3)minConstNode.position;
            }
            else if (minNode != null)
            {
                nn.constrainedNode = minNode;
                nn.constClampedPosition = (Vector3)minNode.position;
            }

            return nn;
        }

        public void UpdateAreaPost(GraphUpdateObject o)
        {
            
        }
        
    }
}
