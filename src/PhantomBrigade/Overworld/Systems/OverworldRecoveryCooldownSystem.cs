/*
 * When simulation time changes and a game is loaded, counts down the recovery cooldown of each
 * entity in the RecoveryCooldown group that has an overworld entity blueprint link. While time
 * remains, the component is replaced with the lower value. Once it runs out, the cooldown and any
 * interaction cooldown are removed, movement stops and deployment is cleared. Entities in player
 * interaction range also get their event availability refreshed, and any detection meter is reset.
 */
using System.Collections.Generic;

using Entitas;

using PhantomBrigade.Data;

using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldRecoveryCooldownSystem : ReactiveSystem<OverworldEntity>
    {
        readonly IGroup<OverworldEntity> groupRecovering;
        readonly OverworldContext overworld;

        public OverworldRecoveryCooldownSystem(Contexts context) : base(context.overworld)
        {
            this.overworld = context.overworld;
            this.groupRecovering = overworld.GetGroup(OverworldMatcher.RecoveryCooldown);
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
            if (!IDUtility.IsGameLoaded())
                return;

            // GetEntities returns an array snapshot, so removing RecoveryCooldown inside the loop
            // does not disturb the iteration.
            var entitiesAll = groupRecovering.GetEntities();
            float dt = overworld.simulationDeltaTime.f;
            
            for (int i = 0; i < entitiesAll.Length; i++)
            {
                var entity = entitiesAll[i];

                // Entities without a blueprint link are skipped, so their cooldown never decreases
                // here.
                if (entity.hasDataLinkOverworldEntityBlueprint)
                {
                    string skeletonKey = entity.dataLinkOverworldEntityBlueprint.data.key;

                    float rtime = entity.recoveryCooldown.f;

                    rtime -= dt;
                    // The comparison is strict, so landing exactly on zero ends recovery. For
                    // example, 1.0 minus 0.25 keeps 0.75, while 0.2 minus 0.25 ends it.
                    if (rtime > 0f)
                    {
                        entity.ReplaceRecoveryCooldown(rtime);
                    }
                    else
                    {
                        entity.RemoveRecoveryCooldown();
                        Debug.LogWarning($"Ending recovery cooldown on entity {entity.ToLog()}");
                        if (entity.hasInteractionCooldown)
                            entity.RemoveInteractionCooldown();

                        entity.StopMovement();

                        if (entity.isDeployed)
                            entity.isDeployed = false;

                        if (entity.isInPlayerInteractionRange)
                        {
                            // Clearing event history and raising the refresh flag makes events
                            // near the player get re-evaluated after recovery.
                            entity.ResetEventEntryHistory();
                            entity.isEventAvailabilityRefresh = true;
                        }
                        
                        if (entity.hasPlayerDetectionMeter)
                        {
                            float tickTimer = entity.playerDetectionMeter.tickTimer;
                            // The detection meter loses its target and drops to zero while its tick timer is kept.
                            entity.ReplacePlayerDetectionMeter(IDUtility.invalidID, 0f, tickTimer);
                        }
                    }
                }
            }
        }
    }
}
