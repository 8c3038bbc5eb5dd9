/*
 * Collects overworld entities that gain a simulation time component and keeps those that still
 * have it when the system runs. Execute takes no action on them, so the only work is done in the
 * constructor, which stores the context and builds a layer mask.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCameraFollowingSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        private LayerMask targetSelectionMask;

        public OverworldCameraFollowingSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;

            targetSelectionMask = LayerMask.GetMask("OverlapTrigger");
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) 
        {
            // Passing a bare matcher makes the collector trigger on the component being added.
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities) 
        { }
    }
}
