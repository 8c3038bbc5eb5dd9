/*
 * When a battle site is added or removed, computes the fraction of time remaining relative to the
 * processed blueprint's time limit. It passes that fraction, with the on or off state, to the view
 * and then refreshes the overlay.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class WarBattleSiteLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public WarBattleSiteLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.BattleSite.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // The blueprint link is required because the time limit comes from it.
            return entity.hasOverworldView && entity.hasDataLinkOverworldEntityBlueprint;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                var blueprint = e.dataLinkOverworldEntityBlueprint.data;
                var state = e.hasBattleSite;
                var blueprintProcessed = blueprint.battleSiteProcessed;
                // On removal, the state is false and progress stays 0.
                float progress = 0f;
                if (state)
                {
                    // A limit of 120 with 30 remaining gives 0.25. Without processed data the
                    // total is 0.01, so any remaining time of 0.01 or more clamps to 1.
                    float timeTotal = blueprintProcessed != null ? Mathf.Max(0.01f, blueprintProcessed.timeLimit) : 0.01f;
                    float timeRemaining = e.battleSite.timeRemaining;
                    progress = Mathf.Clamp01(timeRemaining / timeTotal);
                }
                e.overworldView.view?.OnWarBattleSiteChange(state, progress);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
            }
        }
    }
}
