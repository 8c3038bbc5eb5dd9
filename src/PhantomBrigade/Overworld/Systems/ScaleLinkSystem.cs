/*
 * Pushes an entity's Scale value to its overworld view whenever a non-destroyed entity gains Scale
 * or a view, or has its scale replaced.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

using PhantomBrigade.Linking;

namespace PhantomBrigade.Overworld.Systems
{
    public class ScaleLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public ScaleLinkSystem(Contexts contexts) : base(contexts.overworld) { }
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.AllOf(OverworldMatcher.Scale)
                .AnyOf(OverworldMatcher.OverworldView)
                .NoneOf(OverworldMatcher.Destroyed)
            );
        }
        /// <summary>
        /// Rechecked because the view may have been removed between collection and Execute.
        /// </summary>
        protected override bool Filter(OverworldEntity entity) { return entity.hasOverworldView; }
        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                // The value is forwarded as is; a null view makes the null-conditional call below
                // do nothing.
                var scale = entity.scale.v;
                ((IScaleLink)entity.overworldView.view)?.OnScale(scale);
            }
        }
    }
}
