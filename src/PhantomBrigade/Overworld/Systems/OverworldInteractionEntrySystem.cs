/*
 * Applies a friendly entity's blueprint entry effects to the player base when that entity enters
 * or leaves the player's interaction range. Each change to the range flag is collected. The entity
 * must then have a persistent link, a friendly faction and a blueprint before its entry effect IDs
 * go to EntityEffectUtility, along with whether it is now inside or outside.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;


namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldInteractionEntrySystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldInteractionEntrySystem(Contexts context) : base(context.overworld) { }
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.InPlayerInteractionRange.AddedOrRemoved());
        }
        /// <summary>
        /// Hidden or destroyed entities are skipped whether they are entering or leaving.
        /// </summary>
        protected override bool Filter(OverworldEntity entity) { return !entity.isDestroyed && !entity.isHidden; }
        protected override void Execute(List<OverworldEntity> overworldEntities)
        {
            if (!PhantomBrigade.Data.DataShortcuts.overworld.entityEffectsOnEntry)
                return;

            var playerBase = IDUtility.playerBaseOverworld;
            if (playerBase == null)
                return;

            foreach (var entity in overworldEntities)
            {
                var link = IDUtility.GetLinkedPersistentEntity(entity);
                if (link == null)
                    continue;

                bool friendly = CombatUIUtility.IsFactionFriendly(link.faction.s);
                if (!(entity.hasDataLinkOverworldEntityBlueprint))
                    continue;

                if (!friendly)
                    continue;

                var blueprint = entity.dataLinkOverworldEntityBlueprint.data;
                if (blueprint == null)
                    continue;

                var interactionEffects = blueprint.interactionEffectsProcessed;
                // True on entry and false on exit, because the trigger fires on both addition and
                // removal of the range flag.
                bool inRange = entity.isInPlayerInteractionRange;
                if (interactionEffects != null && interactionEffects.effectsOnEntry != null)
                {
                    foreach (var effectID in blueprint.interactionEffectsProcessed.effectsOnEntry)
                    {
                        EntityEffectUtility.TryEffectOnEntry(playerBase, entity, effectID, inRange);
                    }
                }
            }
        }
    }
}
