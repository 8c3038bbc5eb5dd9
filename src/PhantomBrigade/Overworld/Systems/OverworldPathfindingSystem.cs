/*
 * On startup, makes sure an A* pathfinder instance exists and configures it for the overworld.
 * Unless the overworld context already holds a pathfinding link, it then loads the navigation
 * graph asset named in overworld settings into that instance. When no pathfinder is active, a new
 * one is created on an object that survives scene loads.
 */
using Pathfinding;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPathfindingSystem : IInitializeSystem
    {
        readonly OverworldContext overworld;

        public OverworldPathfindingSystem(Contexts contexts)
        {
            overworld = contexts.overworld;
        }

        public void Initialize()
        {
            if (!AstarPath.active)
            {
                Debug.Log("No valid pathfinder is present when overworld was loaded, so a new one was created");
                var objPathfinder = new GameObject("_PathfindingService");
                objPathfinder.AddComponent<AstarPath>();
                // Keeps the created pathfinder alive across scene changes so later loads find it
                // active.
                Object.DontDestroyOnLoad(objPathfinder);
            }

            // Early out if the system is already linked to pathfinding
            if (overworld.hasPathfindingLink)
            {
                Debug.LogWarning("Overworld has no access to a valid pathfinder");
                return;
            }

            var pathfinder = AstarPath.active;
            // Graph gizmos are hidden, searches run on a low-load automatic thread count, and only
            // errors are logged.
            pathfinder.showGraphs = false;
            pathfinder.showNavGraphs = false;
            pathfinder.threadCount = Pathfinding.ThreadCount.AutomaticLowLoad;
            pathfinder.logPathResults = PathLog.OnlyErrors;

            pathfinder.heuristic = Heuristic.Euclidean;
            // Euclidean distance scaled by 22 is the search heuristic; the scale factor affects
            // how strongly the search favours heading straight toward the goal.
            pathfinder.heuristicScale = 22;

            // Allow for big distance shifts without discarding nodes, any nodes that are further 
            // than this number away by some metric will be penalized instead.
            pathfinder.maxNearestNodeDistance = DataShortcuts.sim.pathfindingMaxSearchRange;

            // The graph is read as raw bytes from a Resources text asset; if it is missing, the
            // pathfinder stays configured but no graphs are deserialized.
            TextAsset navData = Resources.Load<TextAsset>(DataLinker<DataContainerSettingsOverworld>.data.navGraphAssetPath);
            if (navData == null)
            {
                Debug.LogWarning($"Unable to locate graph asset at {overworld.graphLoadRequest.s}");
                return;
            }

            AstarPath.active.data.DeserializeGraphs(navData.bytes);
        }
    }
}
