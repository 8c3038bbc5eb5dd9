// Stand-in for the pathfinding library's seeker: starts path requests for its object, keeps one in flight and post-processes the result.
using System;
using UnityEngine;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
        /// <summary>Bit mask of the node tags paths from this seeker may enter.</summary>
        public int traversableTags = -1;

        public StartEndModifier startEndModifier = new StartEndModifier();

        private Path currentPath;

        public bool IsDone()
        {
            return currentPath == null || currentPath.IsDone();
        }

        /// <summary>Fails the path in flight; its callback still comes, with the error set.</summary>
        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (!IsDone())
                currentPath.FailWithError("Canceled by script (Seeker.CancelCurrentPathRequest)");
        }

        /// <summary>Searches a path between the points; the callback gets it post-processed, on the pathfinder's next update.</summary>
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            ABPath path = ABPath.Construct(start, end);
            path.callback = p =>
            {
                PostProcess(p);
                callback?.Invoke(p);
            };
            return StartPath(path);
        }

        /// <summary>Searches a path between the points and hands it back with the given id, as searched: the caller post-processes it.</summary>
        public Path StartPathWithID(Vector3 start, Vector3 end, int id, Action<Path, int> callback)
        {
            ABPath path = ABPath.Construct(start, end);
            path.callback = p => callback?.Invoke(p, id);
            return StartPath(path);
        }

        private Path StartPath(Path path)
        {
            // A new request replaces the one in flight.
            if (!IsDone())
                currentPath.FailWithError("Canceled because a new path was requested");
            path.enabledTags = traversableTags;
            currentPath = path;
            AstarPath.StartPath(path);
            return path;
        }

        /// <summary>Runs the seeker's modifiers over a searched path.</summary>
        public void PostProcess(Path path)
        {
            if (path == null || path.error)
                return;
            startEndModifier?.Apply(path);
        }
    }

    /// <summary>Moves the ends of a path from the nodes' positions to, or toward, the requested points.</summary>
    [Serializable]
    public class StartEndModifier
    {
        public enum Exactness
        {
            /// <summary>The node's position.</summary>
            SnapToNode,
            /// <summary>The requested point.</summary>
            Original,
            /// <summary>The nearest point to the requested one on the first (or last) segment of the path.</summary>
            Interpolate,
            /// <summary>The nearest point on the node; a node here is a point, so its position.</summary>
            ClosestOnNode,
            /// <summary>As Interpolate, along the node's connection on the path.</summary>
            NodeConnection,
        }

        public Exactness exactStartPoint = Exactness.Original;
        public Exactness exactEndPoint = Exactness.ClosestOnNode;

        public void Apply(Path path)
        {
            ABPath ab = path as ABPath;
            if (ab == null || path.path.Count == 0 || path.vectorPath.Count == 0)
                return;
            var points = path.vectorPath;
            int last = points.Count - 1;
            points[0] = Snap(exactStartPoint, ab.originalStartPoint, path.path[0].position, last > 0 ? path.path[1].position : path.path[0].position);
            points[last] = Snap(exactEndPoint, ab.originalEndPoint, path.path[path.path.Count - 1].position, last > 0 ? path.path[path.path.Count - 2].position : path.path[0].position);
        }

        private static Vector3 Snap(Exactness exactness, Vector3 original, Vector3 node, Vector3 neighbour)
        {
            switch (exactness)
            {
                case Exactness.Original:
                    return original;
                case Exactness.Interpolate:
                case Exactness.NodeConnection:
                    Vector3 segment = neighbour - node;
                    float lengthSqr = segment.sqrMagnitude;
                    if (lengthSqr <= 0f)
                        return node;
                    return node + segment * Mathf.Clamp01(Vector3.Dot(original - node, segment) / lengthSqr);
                default:
                    return node;
            }
        }
    }

    /// <summary>Path smoothing by line of sight; there is no line-of-sight query headless, so it keeps its settings and leaves paths as they are.</summary>
    public class RaycastModifier : MonoBehaviour
    {
        public bool useRaycasting = true;
        public bool use2DPhysics;
        public bool useGraphRaycasting;
    }
}
