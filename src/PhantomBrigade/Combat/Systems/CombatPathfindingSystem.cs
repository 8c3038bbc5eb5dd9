/*
 * Owns the A* pathfinder used in combat and rebuilds the navigation graph when a rescan is
 * requested. Initialize runs first and ensures that one AstarPath instance exists and is
 * configured. It stores that instance in the context's pathfinding link with no graph yet. Each
 * time the rescan request flag is raised, Execute clears it, finds or creates a PhantomNavGraph,
 * caches it in the same link and scans it.
 */
using System.Collections.Generic;

using UnityEngine;
using Entitas;
using Pathfinding;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatPathfindingSystem : ReactiveSystem<CombatEntity>, IInitializeSystem
    {
        readonly CombatContext combat;

        public CombatPathfindingSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.isPathRescanRequest;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.PathRescanRequest.Added());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // turn off the pathfinding rescan request
            // ... this avoids a feedback loop, because this handler is also triggered when PhantomGraph BakeNow is called
            combat.isPathRescanRequest = false;

            // The link comes from Initialize, so it is absent only if Initialize has not run or
            // the link was removed.
            if (!combat.hasPathfindingLink)
            {
                Debug.LogWarning("Combat context has no pathfinding link, failed to generate graph!");
                return;
            }

            AstarPath astar = combat.pathfindingLink.pathfinder;
            PhantomNavGraph graph = combat.pathfindingLink.graph;
            // The graph is resolved lazily on the first rescan and cached in the link, so later
            // rescans skip the search.
            if (graph == null)
            {
                AstarData data = astar.data;

                // The first PhantomNavGraph already registered with the pathfinder is reused,
                // which keeps a second graph of that type from being added.
                foreach (NavGraph item in data.graphs)
                {
                    PhantomNavGraph phantomNavGraph = item as PhantomNavGraph;
                    if (phantomNavGraph != null)
                    {
                        graph = phantomNavGraph;
                        break;
                    }
                }

                if (graph == null)
                {
                    graph = data.AddGraph(typeof(PhantomNavGraph)) as PhantomNavGraph;
                }

                combat.pathfindingLink.graph = graph;
            }

            // Scan runs on every accepted request, including when the graph was only just created.
            graph.Scan();
        }

        public void Initialize()
        {
            // An existing link means a pathfinder is already set up, so its settings are left
            // untouched.
            if (combat.hasPathfindingLink)
                return;

            // create pathfinder instance

            if (!AstarPath.active)
            {
                GameObject pathfindeerObj = new GameObject("_PathfindingService");
                // The service object survives scene loads, so later combat setups find it through
                // AstarPath.active rather than creating another.
                Object.DontDestroyOnLoad(pathfindeerObj);
                pathfindeerObj.AddComponent<AstarPath>();
            }

            AstarPath astar = AstarPath.active;

            astar.showGraphs = false;
            astar.showNavGraphs = false;
            astar.threadCount = ThreadCount.AutomaticLowLoad;
            astar.logPathResults = PathLog.None;
            astar.heuristic = Heuristic.DiagonalManhattan;
            astar.heuristicScale = 0.33f;

            // The graph slot starts null and is filled by Execute on the first rescan.
            combat.ReplacePathfindingLink(astar, null);
        }
    }
}
