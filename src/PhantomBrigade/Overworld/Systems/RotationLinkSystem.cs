/*
 * Pushes the rotation quaternion to the view whenever Rotation changes on a live entity that has a
 * view.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class RotationLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public RotationLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AllOf(OverworldMatcher.Rotation).AnyOf(OverworldMatcher.OverworldView).NoneOf(OverworldMatcher.Destroyed)); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Only the view component is rechecked before execution.
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                var rotation = e.rotation.q;
                // A null view is skipped, and no other consumer is updated.
                e.overworldView.view?.OnRotation(rotation);
            }
        }
    }
}
