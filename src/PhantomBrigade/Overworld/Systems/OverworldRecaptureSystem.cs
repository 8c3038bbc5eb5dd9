/*
 * Each time simulation time changes on an enabled entity, counts down every RecaptureProgress
 * timer by the simulation delta. When a timer reaches zero and the entity has a persistent entity,
 * the progress is removed and the persistent entity switches to the "Invaders" faction with combat
 * units. A negative log message then names the entity and, if it can be resolved, its province of
 * origin.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldRecaptureSystem : ReactiveSystem<OverworldEntity> 
    {
        private readonly IGroup<OverworldEntity> recapturesInProgress;
        /// <summary>
        /// The group is copied into this list so the loop can remove RecaptureProgress without
        /// altering the collection being iterated.
        /// </summary>
        private readonly List<OverworldEntity> recapturesInProgressCache = new List<OverworldEntity>();
        
        public OverworldRecaptureSystem(Contexts contexts) : base(contexts.overworld) 
        {
            recapturesInProgress = contexts.overworld.GetGroup(OverworldMatcher.RecaptureProgress);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) 
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity) 
        {
            // This filter only gates whether Execute runs; the collected entities are not used,
            // and Execute works on the whole recapture group.
            return entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var dt = Contexts.sharedInstance.overworld.simulationDeltaTime.f;

            recapturesInProgress.GetEntities(recapturesInProgressCache);

            foreach (OverworldEntity overworldEntity in recapturesInProgressCache)
            {
                // The timer is written back even when it goes negative. For example, 0.3 remaining
                // with dt 0.5 becomes -0.2, which completes the recapture below.
                overworldEntity.ReplaceRecaptureProgress(overworldEntity.recaptureProgress.timeRemaining - dt);
                PersistentEntity persistentEntity;
                
                // If no persistent entity is found, the component stays and the timer keeps
                // falling, so the check repeats on later ticks.
                if (overworldEntity.recaptureProgress.timeRemaining <= 0f && 
                    overworldEntity.TryGetPersistentEntity(out persistentEntity))
                {
                    overworldEntity.RemoveRecaptureProgress();
                    persistentEntity.ReplaceFaction("Invaders");
                    persistentEntity.hasCombatUnits = true;

                    var shortEntityName = OverworldUIIntelService.GetEntityName(overworldEntity);
                    
                    // Stays null when there is no province of origin, or when the blueprint or its
                    // name is missing, which selects the message without a province prefix.
                    string provinceName = null;
                    if (persistentEntity.hasProvinceOfOrigin)
                    {
                        var provinceOfOrigin =
                            DataMultiLinkerOverworldProvinceBlueprint.GetEntry(persistentEntity.provinceOfOrigin.s);
                        provinceName = provinceOfOrigin?.textName;
                    }

                    if (!string.IsNullOrEmpty(provinceName))
                        CIViewOverworldLog.AddMessageNegative(
                            $"{provinceName} | {Txt.Get("ui_overworld", "log_ai_recaptured")}: {shortEntityName}");
                    else
                        CIViewOverworldLog.AddMessageNegative(
                            $"{Txt.Get("ui_overworld", "log_ai_recaptured")}: {shortEntityName}");
                }
            }
        }
    }
}
