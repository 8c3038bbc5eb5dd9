/*
 * Counts down expiration timers on overworld entities once per simulation tick and destroys those
 * that run out. While a timer is live, an entity with a view has the remaining fraction pushed to
 * its view and its overlay refreshed. Expired entities are gathered first; they then lose the
 * timer, get an explosion effect if the player can see them, and are marked destroyed together
 * with their linked persistent entity. Nothing runs before the game is loaded or when the tick
 * delta is not positive.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Linking;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldExpirationTimerSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly IGroup<OverworldEntity> expiringEntitiesGroup;
        private readonly OverworldContext overworld;
        /// <summary>
        /// Holds expired entities between the scan and the clean-up pass, and is cleared at the
        /// start of each run.
        /// </summary>
        private List<OverworldEntity> entitiesRemoved = new List<OverworldEntity>();
        public OverworldExpirationTimerSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
            expiringEntitiesGroup =
                overworld.GetGroup(OverworldMatcher
                    .AllOf(OverworldMatcher.ExpirationTimer, OverworldMatcher.DataLinkOverworldEntityBlueprint)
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
            if (!IDUtility.IsGameLoaded()) return;
            
            var t = overworld.simulationTime.f;
            var timeDelta = overworld.simulationDeltaTime.f;
            if (timeDelta <= 0)
                return;
            
            entitiesRemoved.Clear();
            foreach (var entity in expiringEntitiesGroup)
            {
                var timeStart = entity.expirationTimer.startTime;
                var timeExpire = entity.expirationTimer.duration;
                if (t - timeStart < timeExpire)
                {
                    if (entity.hasOverworldView)
                    {
                        var timePassed = t - timeStart;
                        // Fraction of the lifetime left, running from 1 down to 0; the 0.01 floor
                        // avoids dividing by zero. Example: start 10, duration 20 and time 15 give
                        // 1 - 5/20 = 0.75.
                        var timeRemaining = 1f - Mathf.Clamp01(timePassed / Mathf.Max(0.01f, timeExpire));
                        
                        ((IOverworldExpirationLink)entity.overworldView.view)?.OnExpirationChange(true, timeRemaining);
                        CIViewOverworldOverlays.ins.OnEntityChange(entity);
                    }
                }
                else
                {
                    entitiesRemoved.Add(entity);
                }
            }
            
            // Clean-up
            if (entitiesRemoved.Count > 0)
            {
                // Removal happens after the scan because dropping the timer takes the entity out
                // of the group being enumerated.
                foreach (var entity in entitiesRemoved)
                {
                    // Read before the component is removed so the log line below can report it.
                    var durationExpiration = entity.expirationTimer.duration;
                    entity.RemoveExpirationTimer();
                    
                    if (entity.isInPlayerVisionRange && entity.isPlayerKnown)
                    {
                        AssetPoolUtility.ActivateInstance("fx_overworld_explosion", entity.position.v);
                    }

                    Debug.Log($"Destroying entity {entity.ToLog()} due to it reaching its expiration timer after {durationExpiration:0.##}");
                    var persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
                    // The linked persistent entity is destroyed as well. A null link is skipped
                    // here.
                    if (persistentEntity != null)
                        persistentEntity.isDestroyed = true;
                    entity.isDestroyed = true;
                }
            }
        }
    }
}
