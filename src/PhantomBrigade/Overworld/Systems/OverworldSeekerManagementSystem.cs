/*
 * Owns the scene objects behind overworld pathfinding seeker components. Initialize creates one
 * parent transform that survives scene loads. Execute reacts to the seeker component being added
 * or removed. When a component arrives with a null reference, it creates a child object carrying a
 * Seeker and a raycast modifier. When the component goes away, it destroys that object. Two static
 * maps link entity ids to seekers and entities to those ids, and TearDown destroys every tracked
 * object and the parent and clears both maps.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using Pathfinding;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSeekerManagementSystem : ReactiveSystem<OverworldEntity>, ITearDownSystem, IInitializeSystem
    {
        static Transform seekerParent;
        /// <summary>
        /// Keyed by entity id, the same id used in the seeker object's name.
        /// </summary>
        static readonly Dictionary<int, Seeker> seekerLookup = new Dictionary<int, Seeker>();
        /// <summary>
        /// Records the id each entity's seeker was registered under; the removal branch looks it up
        /// here.
        /// </summary>
        static readonly Dictionary<OverworldEntity, int> seekerIds = new Dictionary<OverworldEntity, int>();

        public OverworldSeekerManagementSystem(Contexts contexts) : base(contexts.overworld) { }

        public void Initialize()
        {
            // The parent is static, so a repeated Initialize or a second instance reuses the
            // existing one.
            if (seekerParent != null)
                return;

            seekerParent = new GameObject("Overworld_Seekers").transform;
            Object.DontDestroyOnLoad(seekerParent);
        }

        public void TearDown()
        {
            foreach (KeyValuePair<int, Seeker> entry in seekerLookup)
            {
                if (entry.Value != null)
                {
                    Object.Destroy(entry.Value.gameObject);
                }
            }
            seekerLookup.Clear();
            seekerIds.Clear();
            if (seekerParent != null)
            {
                Object.Destroy(seekerParent.gameObject);
            }
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.PathfindingSeeker.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Accepting every collected entity lets the removal branch run for entities that no
            // longer have the component.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                OverworldEntity e = entities[i];

                // Catch occasions when teardown happens either too early or too late
                if (seekerLookup == null)
                    continue;

                if (e.hasPathfindingSeeker)
                {
                    Seeker seeker = e.pathfindingSeeker.seeker;
                    // Only a null reference gets a new object; a component already holding a
                    // seeker is left as it is.
                    if (seeker == null)
                    {
                        GameObject go = new GameObject(string.Format("Seeker_{0}", e.id.id));
                        go.transform.parent = seekerParent;

                        seeker = go.AddComponent<Seeker>();
                        // The seeker is written into the existing component's field rather than
                        // replacing the component, so no new added event reaches this collector.
                        e.pathfindingSeeker.seeker = seeker;
                        // Dictionary.Add throws if this id already has a seeker registered.
                        seekerLookup.Add(e.id.id, seeker);
                        seekerIds[e] = e.id.id;

                        RaycastModifier raycastModifier = go.AddComponent<RaycastModifier>();
                        raycastModifier.useGraphRaycasting = true;
                        raycastModifier.use2DPhysics = true;
                        raycastModifier.useRaycasting = true;
                    }
                }
                else
                {
                    int seekerId;
                    // Entities whose seeker was never created by this system are absent from the
                    // maps and are ignored.
                    if (seekerIds.TryGetValue(e, out seekerId) && seekerLookup.ContainsKey(seekerId))
                    {
                        Seeker seeker = seekerLookup[seekerId];
                        if (seeker != null)
                        {
                            Object.Destroy(seeker.gameObject);
                        }
                        seekerLookup.Remove(seekerId);
                        seekerIds.Remove(e);
                    }
                }
            }
        }
    }
}
