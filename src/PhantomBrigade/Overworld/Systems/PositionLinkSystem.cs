/*
 * Moves each entity's view to its last detected position whenever that component changes on a live
 * entity that has a blueprint link and a view. It also updates reinforcement UI relative to the
 * player base.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class PositionLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public PositionLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // The collector fires when an entity enters this matcher's set, which includes a
            // replacement of PositionDetectedLast.
            return context.CreateCollector(OverworldMatcher.AllOf(OverworldMatcher.PositionDetectedLast, OverworldMatcher.DataLinkOverworldEntityBlueprint).AnyOf(OverworldMatcher.OverworldView).NoneOf(OverworldMatcher.Destroyed)); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Rechecks both components, since either may have been removed between collection and
            // execution.
            return entity.hasOverworldView && entity.hasPositionDetectedLast;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var playerBaseOverworld = IDUtility.playerBaseOverworld;
            bool hasPlayerBase = playerBaseOverworld != null;
            var playerBasePosition = hasPlayerBase ? playerBaseOverworld.position.v : default;

            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // The view follows the last detected position, while the reinforcement UI below
                // uses the current position component.
                var position = e.positionDetectedLast.v;
                e.overworldView.view?.OnPosition(position);

                if (hasPlayerBase)
                {
                    WorldUIOverworld.OnReinforcementChange(e, e.position.v, playerBasePosition);
                }
            }
        }
    }
}
