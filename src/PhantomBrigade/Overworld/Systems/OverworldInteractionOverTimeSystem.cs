/*
 * Applies over-time effects from friendly entities inside the player's interaction range on each
 * simulation time step. The trigger only signals that SimulationTime was added. The work walks a
 * group of all in-range entities and keeps those with a persistent link, a friendly faction and a
 * blueprint that are neither destroyed nor hidden. Each of their over-time effect IDs is then
 * passed to EntityEffectUtility with the player base.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;


namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldInteractionOverTimeSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly IGroup<OverworldEntity> entitiesInRange;
        public OverworldInteractionOverTimeSystem(Contexts context) : base(context.overworld)
        {
            // Holds every entity with the range flag, including destroyed or hidden ones, which
            // the loop filters out itself.
            entitiesInRange = context.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.InPlayerInteractionRange));
        }
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime.Added());
        }
        /// <summary>
        /// Any entity gaining SimulationTime counts as a tick; the collected entities themselves
        /// are never read.
        /// </summary>
        protected override bool Filter(OverworldEntity entity) { return true; }
        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!PhantomBrigade.Data.DataShortcuts.overworld.entityEffectsOverTime)
                return;

            var playerBase = IDUtility.playerBaseOverworld;
            // Without an overworld player base there is nothing to apply effects to, so the tick
            // is skipped.
            if (playerBase == null)
                return;

            foreach (var entity in entitiesInRange)
            {
                var link = IDUtility.GetLinkedPersistentEntity(entity);
                if (link == null)
                    continue;

                bool friendly = CombatUIUtility.IsFactionFriendly(link.faction.s);
                if (!(entity.hasDataLinkOverworldEntityBlueprint))
                    continue;

                if (!friendly)
                    continue;

                if (entity.isDestroyed || entity.isHidden)
                    continue;

                var blueprint = entity.dataLinkOverworldEntityBlueprint.data;
                if (blueprint == null)
                    continue;

                var interactionEffects = blueprint.interactionEffectsProcessed;
                if (interactionEffects != null && interactionEffects.effectsOverTime != null)
                {
                    foreach (var effectID in blueprint.interactionEffectsProcessed.effectsOverTime)
                    {
                        EntityEffectUtility.TryEffectOverTime(playerBase, entity, effectID);
                    }
                }
            }
        }
    }
}
