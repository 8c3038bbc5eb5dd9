// Stand-in for the pathfinding library's path requests: an A* search over the graphs' nodes and connections between the nodes nearest to two points.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Each ABPath is searched as a plain A* search. Calculate picks the nodes nearest its two
    /// points that its tag mask accepts. It then expands their connections in order of summed
    /// connection costs and penalties plus the estimate from AstarPath, rebuilds the node list from
    /// the parent map and sets Complete or Error. ReturnPath hands the result to the callback once.
    /// </summary>
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState
    {
        NotCalculated,
        Error,
        Complete,
        Partial,
    }

    public abstract class Path
    {
        public OnPathDelegate callback;

        /// <summary>The nodes the path goes through, start node first.</summary>
        public List<GraphNode> path = new List<GraphNode>();

        /// <summary>The points the path goes through; modifiers may move the ends.</summary>
        public List<Vector3> vectorPath = new List<Vector3>();

        /// <summary>Bit mask of the node tags the path may enter.</summary>
        public int enabledTags = -1;

        private bool returned;

        public PathCompleteState CompleteState { get; protected set; }

        public bool error => CompleteState == PathCompleteState.Error;

        public string errorLog { get; private set; } = string.Empty;

        /// <summary>True once the path has been searched (or failed) and handed back.</summary>
        public bool IsDone()
        {
            return returned;
        }

        public void FailWithError(string msg)
        {
            CompleteState = PathCompleteState.Error;
            errorLog += msg;
        }

        internal abstract void Calculate(AstarPath astar);

        internal void ReturnPath()
        {
            if (returned)
                return;
            returned = true;
            callback?.Invoke(this);
        }

        protected bool CanTraverse(GraphNode node)
        {
            return node != null && node.Walkable && ((enabledTags >> (int)node.Tag) & 1) != 0;
        }
    }

    /// <summary>A path from one point to another.</summary>
    public class ABPath : Path
    {
        public Vector3 originalStartPoint;
        public Vector3 originalEndPoint;
        public Vector3 startPoint;
        public Vector3 endPoint;
        public GraphNode startNode;
        public GraphNode endNode;

        /// <summary>
        /// Each call makes a new ABPath, where the library takes one from its path pool and sets it
        /// up.
        /// </summary>
        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath
            {
                originalStartPoint = start,
                originalEndPoint = end,
                startPoint = start,
                endPoint = end,
                callback = callback,
            };
        }

        internal override void Calculate(AstarPath astar)
        {
            NNConstraint constraint = new NNConstraint { tags = enabledTags };
            NNInfo start = astar.GetNearest(originalStartPoint, constraint);
            NNInfo end = astar.GetNearest(originalEndPoint, constraint);
            if (start.node == null)
            {
                FailWithError("Couldn't find a node close to the start point");
                return;
            }
            if (end.node == null)
            {
                FailWithError("Couldn't find a node close to the end point");
                return;
            }

            startNode = start.node;
            endNode = end.node;
            startPoint = start.position;
            endPoint = end.position;

            Dictionary<GraphNode, uint> costs = new Dictionary<GraphNode, uint> { [startNode] = startNode.Penalty };
            Dictionary<GraphNode, GraphNode> parents = new Dictionary<GraphNode, GraphNode>();
            HashSet<GraphNode> closed = new HashSet<GraphNode>();
            PriorityQueue<GraphNode, double> open = new PriorityQueue<GraphNode, double>();
            open.Enqueue(startNode, astar.EstimateCost(startNode.position, endNode.position));

            while (open.TryDequeue(out GraphNode current, out _))
            {
                if (!closed.Add(current))
                    continue;
                if (current == endNode)
                {
                    for (GraphNode node = endNode; node != null; node = parents.TryGetValue(node, out GraphNode parent) ? parent : null)
                        path.Add(node);
                    path.Reverse();
                    foreach (GraphNode node in path)
                        vectorPath.Add(node.position);
                    CompleteState = PathCompleteState.Complete;
                    return;
                }

                uint currentCost = costs[current];
                current.GetConnections(next =>
                {
                    if (closed.Contains(next) || !CanTraverse(next))
                        return;
                    uint cost = currentCost + current.GetConnectionCost(next) + next.Penalty;
                    if (costs.TryGetValue(next, out uint known) && known <= cost)
                        return;
                    costs[next] = cost;
                    parents[next] = current;
                    open.Enqueue(next, cost + astar.EstimateCost(next.position, endNode.position));
                });
            }

            FailWithError("Searched all reachable nodes, but couldn't find target");
        }
    }
}
