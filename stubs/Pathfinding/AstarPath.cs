// Stand-in for the pathfinding library's central component: holds the graphs, answers nearest-node queries and runs queued path searches each frame.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    /// <summary>The pathfinder in use; the last one awoken.</summary>
    public static AstarPath active;

    public AstarData data = new AstarData();

    public AstarData astarData => data;

    public NavGraph[] graphs => data.graphs;

    public bool showGraphs;
    public bool showNavGraphs;
    public ThreadCount threadCount = ThreadCount.None;
    public PathLog logPathResults = PathLog.Normal;
    public Heuristic heuristic = Heuristic.Euclidean;
    public float heuristicScale = 1f;

    /// <summary>Nearest-node queries with a distance constraint accept no node further than this.</summary>
    public float maxNearestNodeDistance = 100f;

    public float maxNearestNodeDistanceSqr => maxNearestNodeDistance * maxNearestNodeDistance;

    private readonly List<Path> pathQueue = new List<Path>();

    protected virtual void Awake()
    {
        active = this;
    }

    protected virtual void OnDestroy()
    {
        if (active == this)
            active = null;
    }

    /// <summary>Queues a path: it is searched, and its callback called, on the pathfinder's next update.</summary>
    public static void StartPath(Path path)
    {
        if (active == null)
        {
            path.FailWithError("No AstarPath object in the scene");
            path.ReturnPath();
            return;
        }
        active.pathQueue.Add(path);
    }

    protected virtual void Update()
    {
        if (pathQueue.Count == 0)
            return;
        Path[] paths = pathQueue.ToArray();
        pathQueue.Clear();
        foreach (Path path in paths)
        {
            if (!path.error)
                path.Calculate(this);
            LogPathResult(path);
            // A failing callback must not keep the other paths from coming back.
            try
            {
                path.ReturnPath();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private void LogPathResult(Path path)
    {
        if (logPathResults == PathLog.None)
            return;
        if (path.error)
            Debug.LogWarning("Path Failed: " + path.errorLog);
        else if (logPathResults != PathLog.OnlyErrors)
            Debug.Log($"Path Completed: {path.path.Count} nodes");
    }

    /// <summary>The nearest node over all graphs that the constraint accepts; a null node when there is none.</summary>
    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        GraphNode bestNode = null;
        Vector3 bestPosition = Vector3.zero;
        float bestDist = float.PositiveInfinity;
        float maxDistSqr = constraint != null && constraint.constrainDistance ? maxNearestNodeDistanceSqr : float.PositiveInfinity;

        foreach (NavGraph graph in data.graphs)
        {
            if (graph == null)
                continue;
            NNInfoInternal info = graph.GetNearest(position, constraint, null);
            GraphNode node = info.constrainedNode;
            Vector3 point = info.constClampedPosition;
            if (node == null)
            {
                node = info.node;
                point = info.clampedPosition;
            }
            if (node == null || constraint != null && !constraint.Suitable(node))
                continue;
            float dist = (point - position).sqrMagnitude;
            if (dist < bestDist && dist <= maxDistSqr)
            {
                bestDist = dist;
                bestNode = node;
                bestPosition = point;
            }
        }
        return new NNInfo(bestNode, bestPosition);
    }

    /// <summary>Estimated cost from one point to another, in connection cost units.</summary>
    public float EstimateCost(Vector3 from, Vector3 to)
    {
        Vector3 d = to - from;
        float dx = Mathf.Abs(d.x), dy = Mathf.Abs(d.y), dz = Mathf.Abs(d.z);
        float estimate;
        switch (heuristic)
        {
            case Heuristic.Manhattan:
                estimate = dx + dy + dz;
                break;
            case Heuristic.DiagonalManhattan:
                estimate = 1.41421356f * Mathf.Min(dx, dz) + Mathf.Abs(dx - dz) + dy;
                break;
            case Heuristic.Euclidean:
                estimate = d.magnitude;
                break;
            default:
                estimate = 0f;
                break;
        }
        return estimate * 1000f * heuristicScale;
    }
}

namespace Pathfinding
{
    public enum ThreadCount
    {
        AutomaticLowLoad = -1,
        AutomaticHighLoad = -2,
        None = 0,
        One = 1,
    }

    public enum PathLog
    {
        None,
        Normal,
        Heavy,
        InGame,
        OnlyErrors,
    }

    public enum Heuristic
    {
        Manhattan,
        DiagonalManhattan,
        Euclidean,
        None,
    }
}
