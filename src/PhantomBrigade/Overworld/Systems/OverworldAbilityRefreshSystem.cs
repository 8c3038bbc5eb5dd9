/*
 * Reactive system that runs when an overworld entity gains or loses Deployed. For the player base
 * it requests a base ability availability refresh. For other entities in player interaction range
 * that are not deployed after the change, it flags an event availability refresh.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems {
    public class OverworldAbilityRefreshSystem : ReactiveSystem<OverworldEntity> {
        public OverworldAbilityRefreshSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) {
            return context.CreateCollector(OverworldMatcher.Deployed.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity) {
            return true;
        }
        
        protected override void Execute(List<OverworldEntity> entities) {
            var overworld = Contexts.sharedInstance.overworld;
            var b = IDUtility.playerBaseOverworld;

            foreach (var e in entities) {
                // The base is handled first and always skips the entity checks below.
                if (e == b) {
                    overworld.isBaseAbilitiesAvailableRefresh = true;
                    continue;
                }

                if (!e.isInPlayerInteractionRange)
                    continue;

                // Entities that just became deployed are skipped, so only those that lost Deployed
                // are refreshed.
                if (e.isDeployed)
                    continue;

                e.isEventAvailabilityRefresh = true;
            }
        }
    }
}
