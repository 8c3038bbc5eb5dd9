/*
 * Builds the overworld update pipeline as two Entitas features and defines the reactive systems
 * that refresh threat ratings and drive overworld actions. OverworldSystems adds its systems in a
 * fixed order, and an Entitas feature runs its children in the order they were added, so each
 * group sees the state left by the groups before it in the same frame. The two threat-refresh
 * systems recompute escalated threat for persistent entities when a base's threat rating or a
 * province's escalation level changes. The action systems react to the Cancelled and Completed
 * flags: they apply the configured changes, mark the action destroyed and end it. The progress
 * system advances every running action whenever simulation time is set.
 */
using System;
using UnityEngine;
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using Pathfinding;
using PhantomBrigade.Overworld.View;

namespace PhantomBrigade.Overworld.Systems
{
    //
	// Parent systems
	//

    public class OverworldSystems : Feature
    {
        /// <summary>
        /// Systems run in the order of these Add calls, so moving a line changes which state a
        /// system sees during the same frame.
        /// </summary>
        public OverworldSystems(Contexts contexts)
        {
            //
            // General functionality
            //

            Add(new OverworldBootstrap(contexts));
            Add(new OverworldAddViewSystem(contexts));
            Add(new OverworldPathfindingSystem(contexts));
            Add(new OverworldTimeSystem(contexts));
            Add(new OverworldStaticLocationGenerationSystem(contexts));
            Add(new OverworldCombatCompletionSystem());
            Add(new OverworldCombatOutcomeProcessingSystem(contexts));
            Add(new OverworldProvinceFactionApplicationSystem(contexts));

            //
            // Base health, production, upkeep
            //

            Add(new OverworldProductionSystem(contexts));
            Add(new OverworldRecoveryCooldownSystem(contexts));
            Add(new OverworldUpkeepSystem(contexts));
            Add(new OverworldPilotHealthRecoverySystem(contexts));

            //
            // AI
            //

            Add(new OverworldAISystems(contexts));

            //
            // Ranging and UI
            //

            Add(new OverworldRangeSystem(contexts));
            Add(new OverworldCameraSystems(contexts));

            //
            // Movement
            //

            Add(new OverworldPointerSystem(contexts));
            Add(new OverworldUILinkHoverSystem(contexts));
            Add(new OverworldUILinkSelectionSystem(contexts));
            Add(new OverworldUILinkResupplySystem(contexts));
            Add(new OverworldMoveToOrderSystem(contexts));

            Add(new OverworldDestinationMarkTrackingSystem(contexts));
            // Within each frame, seeker and path handling run after destination marks are tracked
            // and before destinations are checked and marks cleaned up.
            Add(new OverworldSeekerAssignmentSystem(contexts));
            Add(new OverworldSeekerManagementSystem(contexts));
            Add(new OverworldPathRequestSystem(contexts));
            Add(new OverworldDestinationCheckingSystem(contexts));
            Add(new OverworldDestinationMarkCleanupSystem(contexts));

            Add(new OverworldFacingDirectionSystem(contexts));
            Add(new OverworldRotateToFacingSystem(contexts));

            Add(new OverworldMovementMultiplierTweenSystem(contexts));
            // Movement runs after facing and rotation have been updated and after the movement
            // multiplier tween, and path completion is checked only after movement.
            Add(new OverworldMovementSystem(contexts));
            Add(new OverworldPathCompleteSystem(contexts));
            Add(new OverworldExpirationTimerSystem(contexts));

            Add(new OverworldMovementUISystem(contexts));
            Add(new OverworldPositionValidationSystem(contexts));

            //
            // War progress and escalation
            //

            Add(new OverworldVerifyProvince(contexts));
            Add(new OverworldEscalationSystem(contexts));
            Add(new OverworldEscalationLevelSystem(contexts));
            Add(new OverworldThreatRefreshFromEscalationSystem(contexts));
            Add(new OverworldThreatRefreshFromBaseSystem(contexts));
            Add(new OverworldHopeSystem(contexts));
            Add(new OverworldUILinkEscalationSystem(contexts));
            Add(new OverworldUILinkEscalationLevelSystem(contexts));

            // War score
            Add(new OverworldWarScoreRegenSystem(contexts));
            Add(new OverworldWarCandidateSystem(contexts));
            Add(new OverworldWarCheckSystem(contexts));
            Add(new PersistentWarCandidateSystem(contexts));
            Add(new OverworldWarTerminationSystem(contexts));
            Add(new OverworldUILinkStopWarSystem(contexts));

            // War and battle site action spawning
            Add(new OverworldUILinkStartWarSystem(contexts));
            Add(new OverworldUILinkWarSystem(contexts));
            Add(new OverworldWarBaseSpawnSystem(contexts));
            Add(new OverworldSetWarObjectivesSystem(contexts));
            Add(new OverworldBattleSiteSpawnSystem(contexts));
            Add(new OverworldBattleSiteTimeoutSystem(contexts));
            Add(new OverworldUILinkWarObjectivesSystem(contexts));
            Add(new OverworldUILinkWarObjectivesDecisiveSystem(contexts));
            Add(new OverworldUILinkBattleSiteSystem(contexts));

            //
            // Base upgrading and repair
            //

            Add(new OverworldBaseLevelSystem(contexts));
            Add(new OverworldRepairSystem(contexts));
            Add(new OverworldUILinkRepairSystem(contexts));

            //
            // Events
            //

            Add(new OverworldEventSystems(contexts));

            //
            // Interactions
            //

            Add(new OverworldInteractionEntrySystem(contexts));
            Add(new OverworldInteractionOverTimeSystem(contexts));

            //
            // Music and other audio
            //

            Add(new OverworldMusicSystem(contexts));

            //
            // Visual feedback
            //

            Add(new OverworldCrawlerAnimationSystem(contexts));
            Add(new OverworldListenerSystem(contexts));

            //
            // Cleanup
            //

            Add(new OverworldPathfindingCleanupSystem(contexts));

            //
            // Gameplay logic: work in progress
            //

            Add(new OverworldSwitchCamera(contexts));
            Add(new MovementModeSwitchSystem(contexts));
            Add(new OverworldObserverRangeAnimationSystem(contexts));

            Add(new OverworldBatterySystem(contexts));

            Add(new OverworldAbilityRainSensorSystem(contexts));
            Add(new OverworldAbilityRefreshSystem(contexts));

            // These systems must be the last, order respective
            Add(new OverworldBaseAbilitySystems(contexts));
        }
    }

    public class OverworldSystemsPermanent : Feature
    {
        public OverworldSystemsPermanent(Contexts contexts)
        {
            // New-o-matic: Stage WIP systems to have UI access when overworld itself is not loaded

            Add(new OverworldActionSystems(contexts));

            Add(new PersistentCombatReadinessSystem(contexts));
            Add(new PersistentCombatReadinessUILinkSystem(contexts));
            Add(new OverworldPilotConditionSystem(contexts));

            Add(new PersistentResourceUILinkSystem(contexts));
            Add(new OverworldObserverVisionRangeLinkSystem(contexts));
            Add(new OverworldTimeSystemPermanent(contexts));
            Add(new OverworldAssetLinkCleanupSystem(contexts));
            Add(new OverworldProvinceAutoMemorySystem(contexts));

            //
            // Essential permanent systems before cleanup
            //

            Add(new OverworldLinkSystems(contexts));
            Add(new OverworldProvinceLinkSystems(contexts));
            Add(new OverworldCleanupSystems(contexts));
            Add(new OverworldActionCleanupSystems(contexts));
            Add(new OverworldTimedAutosaveSystem(contexts));
        }
    }

    /// <summary>
    /// Reacts when ThreatRatingBase is added to or removed from a persistent entity and recomputes
    /// its escalated threat from the linked overworld entity and its home province. An invader
    /// whose base threat is missing or not positive is treated as defeated: it loses its combat
    /// units, switches to the Phantoms faction and has its AI state reset.
    /// </summary>
    public class OverworldThreatRefreshFromBaseSystem : ReactiveSystem<PersistentEntity>
    {
        public OverworldThreatRefreshFromBaseSystem(Contexts contexts) : base(contexts.persistent) { }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.ThreatRatingBase.AddedOrRemoved());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            // The filter is checked again at execute time, because a collected entity may have
            // been disabled or destroyed since it was gathered, and hasProvinceOfOrigin must hold
            // because Execute reads provinceOfOrigin.
            return entity.isEnabled && !entity.isDestroyed && entity.isOverworldTag && entity.hasProvinceOfOrigin;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            foreach (PersistentEntity entity in entities)
            {
                OverworldEntity ov = entity.GetLinkedOverworldEntity();
                // The origin key names a persistent province entity, and the escalation data is
                // read from that province's linked overworld entity.
                OverworldEntity prov = IDUtility.GetPersistentEntity(entity.provinceOfOrigin.s).GetLinkedOverworldEntity();

                OverworldUtility.UpdateThreatRatingEscalated(ov, entity, prov);

                // This check covers both triggers: a removed component counts as no threat, and so
                // does a value of 0 or less, for example threatRatingBase.f = 0.
                if (!entity.hasThreatRatingBase || entity.threatRatingBase.f <= 0f)
                {
                    // Only the Invaders faction is converted, so an entity of any other faction
                    // with no threat keeps its faction and units.
                    if (entity.faction.s == "Invaders")
                    {
                        // Invader lacks threat rating - assume it's defeated
                        entity.hasCombatUnits = false;
                        entity.ReplaceFaction("Phantoms");

                        // The same state machine instance is kept while its state is set to
                        // FastFSM.InvalidID, which stops the agent from carrying on in its old
                        // state.
                        if (ov.hasAgentStateMachine)
                        {
                            FastFSM<OverworldFSMData> agent = ov.agentStateMachine.stateMachine;
                            ov.ReplaceAgentStateMachine(agent, FastFSM.InvalidID, 0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs when a province's ProvinceEscalationLevel is added or removed and recomputes escalated
    /// threat for every persistent entity that came from that province. The cost is each changed
    /// province times the size of the whole group.
    /// </summary>
    public class OverworldThreatRefreshFromEscalationSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly IGroup<PersistentEntity> persistentEntitiesFromProvince;
        public OverworldThreatRefreshFromEscalationSystem(Contexts contexts) : base(contexts.overworld)
        {
            // This group only requires the tag and the origin, and the system applies no enabled
            // or destroyed check of its own to these entities.
            persistentEntitiesFromProvince = contexts.persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.OverworldTag, PersistentMatcher.ProvinceOfOrigin));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceEscalationLevel.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities) { 
            foreach (OverworldEntity provinceOv in entities)
            {
                foreach (PersistentEntity entity in persistentEntitiesFromProvince)
                {
                    // Entities are matched to the province by plain string equality between their
                    // origin key and the province's nameInternal.
                    if(entity.provinceOfOrigin.s == provinceOv.nameInternal.s)
                    {
                        OverworldUtility.UpdateThreatRatingEscalated(entity.GetLinkedOverworldEntity(), entity, provinceOv);
                    }
                }
            }
        }
    }

    //
    // Action events
    //

    public class OverworldActionCancellationEventSystem : ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionCancellationEventSystem(Contexts contexts) : base(contexts.overworldAction) { }

        protected override ICollector<OverworldActionEntity> GetTrigger(IContext<OverworldActionEntity> context)
        {
            return context.CreateCollector(OverworldActionMatcher.Cancelled.Added());
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
            return entity.hasDataKeyOverworldAction && entity.isCancelled && !entity.isDestroyed;
        }

        /// <summary>
        /// Handles each cancelled action that still has a data key and is not yet destroyed. It
        /// logs the cancellation, plays the onAborted audio event when one is configured, applies
        /// changesOnCancellation, then destroys the action and ends it. The destroyed check in the
        /// filter keeps an action from being processed twice.
        /// </summary>
        protected override void Execute(List<OverworldActionEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                OverworldActionEntity entity = entities[i];
                Debug.Log("Action " + entity.ToLog() + " is cancelled");

                if (entity.hasDataLinkOverworldAction)
                {
                    DataBlockOverActionAudio data = entity.dataLinkOverworldAction.data.audio;
                    if (data != null && !string.IsNullOrEmpty(data.onAborted))
                    {
                        AudioUtility.CreateAudioEvent(entity.dataLinkOverworldAction.data.audio.onAborted);
                    }
                }

                // The container is null when the action has no data link, so an action with no
                // data is still destroyed and ended, just without changes.
                DataContainerOverworldAction actionDataContainer = entity.hasDataLinkOverworldAction ? entity.dataLinkOverworldAction.data : null;
                if (actionDataContainer != null)
                {
                    OverworldUtility.ApplyChangesForAction(entity, actionDataContainer.changesOnCancellation, "Cancellation");
                }

                // The destroyed flag is set before OnActionEnded, so the end handling already sees
                // the action as destroyed.
                entity.isDestroyed = true;
                OverworldActionUtility.OnActionEnded(entity);
            }
        }
    }

    public class OverworldActionCompletionEventSystem : ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionCompletionEventSystem(Contexts contexts) : base(contexts.overworldAction) { }

        protected override ICollector<OverworldActionEntity> GetTrigger(IContext<OverworldActionEntity> context)
        {
            return context.CreateCollector(OverworldActionMatcher.Completed.Added());
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
            return entity.hasDataKeyOverworldAction && entity.isCompleted && !entity.isDestroyed;
        }

        /// <summary>
        /// Mirrors cancellation but plays no audio and applies changesOnCompletion. The completed
        /// flag is normally set by OnActionCompleted from the progress system.
        /// </summary>
        protected override void Execute(List<OverworldActionEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                OverworldActionEntity entity = entities[i];
                Debug.Log("Action " + entity.ToLog() + " is completed");

                DataContainerOverworldAction actionDataContainer = entity.hasDataLinkOverworldAction ? entity.dataLinkOverworldAction.data : null;
                if (actionDataContainer != null)
                {
                    OverworldUtility.ApplyChangesForAction(entity, actionDataContainer.changesOnCompletion, "Completion");
                }

                entity.isDestroyed = true;
                OverworldActionUtility.OnActionEnded(entity);
            }
        }
    }

    /// <summary>
    /// Advances the progress of every running action each time SimulationTime is added or replaced
    /// on the overworld context. It uses per-tick counters that limit how many actions of one key,
    /// and of one progress group, can advance in a single tick.
    /// </summary>
    public class OverworldActionProgressSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldActionContext overworldAction;
        private readonly OverworldContext overworld;
        private readonly IGroup<OverworldActionEntity> allActions;

        private HashSet<int> progressGroupsModified = new HashSet<int>();
        private Dictionary<string, int> progressJobs = new Dictionary<string, int>();

        public OverworldActionProgressSystem(Contexts context) : base(context.overworld)
        {
            overworldAction = context.overworldAction;
            overworld = context.overworld;
            // Candidates must have a duration, a data key and the Active flag, must carry at least
            // one of progress, start time or owner, and must not already be destroyed or
            // completed.
            allActions = overworldAction.GetGroup(OverworldActionMatcher
                .AllOf(
                    OverworldActionMatcher.Duration,
                    OverworldActionMatcher.DataKeyOverworldAction,
                    OverworldActionMatcher.Active)
                .AnyOf(
                    OverworldActionMatcher.Progress,
                    OverworldActionMatcher.StartTime,
                    OverworldActionMatcher.OverworldOwner)
                .NoneOf(
                    OverworldActionMatcher.Destroyed,
                    OverworldActionMatcher.Completed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entitiesTriggered)
        {
            if (!IDUtility.IsGameLoaded())
                return;

            float simTime = overworld.simulationTime.f;
            float deltaTime = overworld.simulationDeltaTime.f;

            // A zero time step would add no progress, so the whole pass is skipped.
            if (Mathf.Approximately(0f, deltaTime))
                return;

            // While a lock countdown exists, only actions marked haltedByLock stop; the rest keep
            // advancing.
            bool paused = overworld.hasSimulationLockCountdown;

            DataContainerMovementMode movementMode = DataMultiLinker<DataContainerMovementMode>.GetEntry(overworld.activeMovementMode.key, false);
            // A missing movement-mode entry counts as not halting base actions.
            bool haltBaseActions = movementMode?.haltBaseActions ?? false;

            // Both counters are rebuilt from empty on every tick, so caps and group slots apply
            // per tick, not cumulatively.
            progressJobs.Clear();
            progressGroupsModified.Clear();

            // The loop walks an array taken from the group rather than the group itself, because
            // completing or destroying an action during the loop removes it from the group.
            OverworldActionEntity[] entities = allActions.GetEntities();

            OverworldEntity playerBase = IDUtility.playerBaseOverworld;

            for (int i = 0; i < entities.Length; i++)
            {
                OverworldActionEntity entity = entities[i];
                // Actions scheduled to start later than the current simulation time are skipped
                // until that time is reached.
                if (entity.hasStartTime && entity.startTime.f > simTime)
                    continue;

                OverworldEntity owner = IDUtility.GetOverworldEntity(entity.overworldOwner.overworldID);
                DataContainerOverworldAction dataContainer = entity.dataLinkOverworldAction.data;
                if (dataContainer.time == null)
                    continue;
                if (!entity.hasDuration)
                    continue;

                // The action is only flagged destroyed here, without going through cancellation or
                // completion, so neither change set is applied.
                if (dataContainer.requiresDeployment && !owner.isDeployed)
                {
                    entity.isDestroyed = true;
                    continue;
                }

                // When entering battle setup mode, some actions are paused - handle that here
                bool actionHalted = (dataContainer.haltedByMovementModes & haltBaseActions) && owner == playerBase;
                if (actionHalted)
                    continue;
                if (paused && dataContainer.haltedByLock)
                    continue;

                // If at least one progress group slot for the action type has been filled, don't process every matching action

                if (!string.IsNullOrEmpty(dataContainer.progressJobsStat))
                {
                    // The base stat caps how many actions with this key advance per tick. For
                    // example, with a stat value of 2, the first two matching actions advance and
                    // the third is skipped, because the counter has reached 2.
                    bool jobTracked = progressJobs.ContainsKey(dataContainer.key);
                    int jobCounter = jobTracked ? progressJobs[dataContainer.key] : 0;
                    if (BasePartUtility.GetBaseStatAsInt(dataContainer.progressJobsStat) <= jobCounter)
                        continue;
                    else
                    {
                        if (!jobTracked)
                            progressJobs.Add(dataContainer.key, 1);
                        else
                            progressJobs[dataContainer.key] += 1;
                    }
                }

                int progressGroupID = dataContainer.progressGroup;
                // A group ID above 0 lets only the first action of that group, in array order,
                // advance each tick; an ID of 0 or less means the action is ungrouped.
                if (progressGroupID > 0)
                {
                    if (!progressGroupsModified.Contains(progressGroupID))
                        progressGroupsModified.Add(progressGroupID);
                    else
                        continue;
                }

                float entityDuration = entity.duration.f;

                if (!string.IsNullOrEmpty(dataContainer.progressSpeedStat))
                {
                    float stat = BasePartUtility.GetBaseStat(dataContainer.progressSpeedStat);
                    // The speed stat is clamped to at least 1, so it can only shorten the
                    // duration. A duration of 10 with a stat of 2.5 becomes 4; with a stat of 0.5
                    // it stays 10.
                    stat = Mathf.Max(1f, stat);
                    entityDuration /= stat;
                }

                // InverseLerp gives deltaTime / duration clamped to 0..1. With a duration of 4 and
                // a delta of 1 the step is 0.25; a delta longer than the duration gives a full
                // step of 1.
                float deltaProgress = Mathf.InverseLerp(0f, entityDuration, deltaTime);

                if (!entity.hasProgress)
                    entity.AddProgress(0f);

                float fullProgress = entity.progress.f + deltaProgress;

                // Reaching 1 hands the action to OnActionCompleted instead of storing a value of 1
                // or more.
                if (fullProgress >= 1f)
                    OverworldActionUtility.OnActionCompleted(entity);
                else
                    entity.ReplaceProgress(fullProgress);
            }
        }
    }
}
