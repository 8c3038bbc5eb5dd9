/*
 * Reacts when a position component is added to an overworld entity and passes on only those
 * entities that also hold a destination node id, a path and a destination position, handing them
 * to Execute as a list.
 */
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldDestinationCheckingSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldDestinationCheckingSystem(Contexts context) : base(context.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Position.Added());
        }
        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasDestinationNodeId && entity.hasPath && entity.hasDestinationPosition;
        }
        protected override void Execute(List<OverworldEntity> agents)
        {
        }
    }
}
