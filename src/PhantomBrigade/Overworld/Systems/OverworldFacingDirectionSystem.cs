/*
 * Keeps a group of overworld entities that hold a destination position, a position and a facing,
 * excluding destroyed ones. It runs whenever simulation time is set on the context and passes on
 * only entities that carry simulation time.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldFacingDirectionSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly IGroup<OverworldEntity> movingEntities;
        
        public OverworldFacingDirectionSystem(Contexts context) : base(context.overworld)
        {
            // Entitas keeps this group current as components change, so at any moment it lists the
            // entities that hold all three components and lack the destroyed flag.
            movingEntities = context.overworld.GetGroup(OverworldMatcher
                .AllOf(OverworldMatcher.DestinationPosition, 
                    OverworldMatcher.Position, 
                    OverworldMatcher.Facing)
                .NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }
 
        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }
 
        protected override void Execute(List<OverworldEntity> entities)
        {
        }
    }
}
