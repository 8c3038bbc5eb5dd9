/*
 * Entitas reactive systems that start overworld events and keep the overworld UI in step with
 * event and action state. The post-combat system reads the combat site ID from a context-level
 * component, removes that component, then runs ForceExecute. ForceExecute stops on several
 * blocking states, filters the post-combat event set into static scratch collections and enters at
 * most one event. The memory sync system copies "feature_" entries from the player base's event
 * memory into a shared dictionary and refreshes UI when they or the guard reputation change. The
 * remaining systems pause and focus the map when an event starts, or tell the process view about
 * action changes.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldEventEvaluationPostCombatSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Static scratch collections shared by every call of ForceExecute. They are cleared at the
        /// start of each call, so results never carry over between evaluations, but two evaluations
        /// must not overlap.
        /// </summary>
        static List<DataContainerOverworldEvent> eventsAvailable = new List<DataContainerOverworldEvent>();
        static HashSet<int> eventGroupsQualified = new HashSet<int>();
        static Dictionary<int, DataContainerOverworldEvent> eventsAvailablePerGroup = new Dictionary<int, DataContainerOverworldEvent>();
        static HashSet<int> eventGroupsRemoved = new HashSet<int>();

        readonly OverworldContext overworld;
        readonly PersistentContext persistent;

        public OverworldEventEvaluationPostCombatSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
            persistent = context.persistent;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // With no group event given, the collector reacts when the component is added, so each
            // new post-combat request triggers one evaluation.
            return context.CreateCollector(OverworldMatcher.PostCombatOverworldEntityID);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // The data lives on the context rather than on the collected entities, so every entity
            // passes and Execute reads the context directly.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // The ID must be read before the removal on the next line, which discards it; removing
            // it also lets the next add trigger again.
            var targetOverworldID = overworld.postCombatOverworldEntityID.CombatSiteEntityID;

            overworld.RemovePostCombatOverworldEntityID();

            ForceExecute(targetOverworldID);
        }

        /// <summary>
        /// Public and static so it can run outside the reactive trigger. It therefore reads
        /// Contexts.sharedInstance instead of the instance fields.
        /// </summary>
        public static void ForceExecute(int targetOverworldID)
        {
            var logger = DataShortcuts.overworld.logEventCulling;

            var overworld = Contexts.sharedInstance.overworld;
            var persistent = Contexts.sharedInstance.persistent;

            if (!IDUtility.IsGameLoaded())
                return;

            // No new event is chosen while one is already shown or a simulation lock countdown is
            // running.
            if (overworld.hasEventInProgress || overworld.hasSimulationLockCountdown)
                return;

            // A requested or incoming combat also blocks evaluation, so an event cannot open on
            // top of the combat transition.
            if (persistent.hasCombatRequest || persistent.isCombatIncoming)
                return;

            // If this is the campaign start (no progress after ending the final intro sequence), player base may not have coords
            var playerBaseOverworld = IDUtility.playerBaseOverworld;
            if (playerBaseOverworld == null)
                return;

            // A missing or destroyed target becomes null, and filtering and entry below still run
            // with that null target.
            var targetOverworld = IDUtility.GetOverworldEntity(targetOverworldID);
            if (targetOverworld != null && targetOverworld.isDestroyed)
                targetOverworld = null;

            // The province is looked up at the player base's position, not at the target.
            // Evaluation stops when the base stands in no province or in the configured empty
            // province.
            var provinceKeyAtTarget = DataHelperProvince.GetProvinceKeyAtEntity(playerBaseOverworld);
            if (string.IsNullOrEmpty(provinceKeyAtTarget) || provinceKeyAtTarget == DataShortcuts.overworld.emptyProvinceName)
                return;

            var eventsDataAll = DataMultiLinkerOverworldEvent.data;
            var eventsPostBattle = DataMultiLinkerOverworldEvent.eventsEvaluatedPostCombat;

            eventGroupsQualified.Clear();
            eventsAvailable.Clear();
            eventsAvailablePerGroup.Clear();
            eventGroupsRemoved.Clear();

            // Fills eventsAvailable plus the per-group, qualified and removed group collections
            // from the post-combat event set, all relative to the target.
            OverworldEventUtility.FilterEvents(eventsPostBattle, targetOverworld, eventsAvailable, eventsAvailablePerGroup, eventGroupsQualified, eventGroupsRemoved, false);
            // Walks the filtered list in order and enters the first event whose key is not in the
            // target's entry history, then breaks. For example, with [A, B, C] and A already in
            // history, B is entered and C is never tried.
            foreach (var active in eventsAvailable)
            {
                var key = active.key;
                if (!OverworldUtility.IsInEventEntryHistory(targetOverworld, key))
                {
                    Debug.LogWarning($"Picked an event {active.key} from the top of the filtered set of {eventsAvailable.Count}:\n{eventsAvailable.ToStringFormatted(true, null, true, null)}");
                    OverworldEventUtility.TryEnterEvent(active.key, targetOverworld, true, true);
                    break;
                }
            }
        }
    }

    public class PersistentEventMemoryFeatureSyncSystem : ReactiveSystem<PersistentEntity>
    {
        /// <summary>
        /// Reputation seen on the previous run. It starts at 0, so a nonzero value on the first run
        /// triggers a resource UI refresh.
        /// </summary>
        private float reputationValueLast = 0f;
        /// <summary>
        /// Reused buffer of the "feature_" keys found in event memory, cleared at the start of each
        /// Execute.
        /// </summary>
        private List<string> keysToCopy = new List<string>();

        public PersistentEventMemoryFeatureSyncSystem(Contexts contexts) : base(contexts.persistent)
        {
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(
                PersistentMatcher.EventMemory.AddedOrRemoved()
            );
        }

        protected override bool Filter(PersistentEntity entity)
        {
            // Only an enabled, live player base on the overworld that still has event memory
            // passes.
            return !entity.isDestroyed && entity.isEnabled && entity.isOverworldTag && entity.isPlayerBase && entity.hasEventMemory;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            // Only the first collected entity is read; the filter admits player base entities
            // only.
            var all = entities[0].eventMemory.s;
            // Shared dictionary of the last synced feature values. It holds rounded integers.
            var current = EventMemoryFeatureFlag.featureValuesLast;
            var keyHeader = "feature_";

            var change = false;
            keysToCopy.Clear();

            // First pass: any stored key that has vanished from memory marks a change.
            foreach (var kvp in current)
            {
                var key = kvp.Key;
                if (!all.ContainsKey(key))
                {
                    change = true;
                    break;
                }
            }

            // Second pass: collects every prefixed key and flags new keys or values that are not
            // roughly equal to the stored ones. Keys without the prefix are ignored.
            foreach (var kvp in all)
            {
                var key = kvp.Key;
                if (!key.StartsWith(keyHeader))
                    continue;
                keysToCopy.Add(key);

                if (!current.ContainsKey(key))
                {
                    change = true;
                    // Continue rather than break, because keysToCopy must hold every prefixed key
                    // for the rebuild below.
                    continue;
                }
                var valueOther = kvp.Value;
                var valueCurrent = current[key];
                if (!valueOther.RoughlyEqual(valueCurrent))
                    change = true;
            }

            if (change)
            {
                // The dictionary is rebuilt from scratch, so removed keys drop out. For example,
                // with memory {feature_a: 1, feature_b: 3} and stored {feature_a: 1}, the missing
                // feature_b forces a rebuild to {feature_a: 1, feature_b: 3}.
                current.Clear();
                foreach (var key in keysToCopy)
                {
                    current.Add(key, Mathf.RoundToInt(all[key]));
                }
                OverworldUtility.RefreshFeatureDependentUI();
            }

            // Also refresh resource UI if reputation changed - that will affect the "enough?" status
            // of offer with those requirements

            var reputationCurrent = 0f;
            // If the key is absent, TryGetValue sets the out value to 0, so missing reputation
            // counts as 0.
            all.TryGetValue("world_reputation_guard", out reputationCurrent);
            if (!reputationValueLast.RoughlyEqual(reputationCurrent))
            {
                reputationValueLast = reputationCurrent;
                CIViewOverworldRoot.ins.OnResourceChange();
            }
        }
    }

    /// <summary>
    /// Groups the event systems; Entitas runs them in the order they are added here.
    /// </summary>
    public class OverworldEventSystems : Feature
    {
        public OverworldEventSystems(Contexts contexts)
        {
            Add(new OverworldEventEvaluationPostCombatSystem(contexts));
            Add(new OverworldEventEvaluationOnProvinceLiberationSystem(contexts));
            Add(new OverworldEventAvailabilityRefreshSystem(contexts));
            Add(new OverworldEventEvaluationOverTimeSystem(contexts));
            Add(new OverworldEventAutoMemorySystem(contexts));
            Add(new OverworldEventAutoMemoryCleanUpSystem(contexts));
            Add(new OverworldEventUILinkSystem(contexts));
        }
    }

    public class OverworldEventUILinkSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldContext overworld;

        public OverworldEventUILinkSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.EventInProgress.Added()
            );
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasEventInProgress;
        }

        /// <summary>
        /// Runs when an event starts: halts simulation time, centres the camera on the player base,
        /// selects the event target, opens the event view at the stored step and counts the event
        /// in world memory.
        /// </summary>
        protected override void Execute(List<OverworldEntity> entities)
        {
            overworld.ReplaceSimulationTimeScale(0f);
            // Assumes the player base overworld entity exists; its position is read without a null
            // check.
            overworld.ReplaceCameraFocusRequest(IDUtility.playerBaseOverworld.position.v);

            var key = overworld.eventInProgress.key;
            var step = overworld.eventInProgress.step;

            var targetOverworldEntity = IDUtility.GetOverworldEntity(overworld.eventInProgress.targetOverworldID);
            if (targetOverworldEntity != null)
            {
                var targetOverworldEntityID = targetOverworldEntity.id.id;
                // With no current selection, the invalid ID never equals the target ID, so the
                // target becomes selected.
                var overworldEntityID = overworld.hasSelectedEntity ? overworld.selectedEntity.id : IDUtility.invalidID;

                // Replaces the selection only when it differs, which avoids a redundant component
                // replace.
                if (overworldEntityID != targetOverworldEntityID)
                    overworld.ReplaceSelectedEntity(targetOverworldEntityID);
            }

            CIViewOverworldEvent.ins.TryEntryToStep(key, step);
            OverworldUtility.IncrementWorldMemory("world_auto_events_total");
        }
    }

    public class OverworldPlayerDeploymentSystem : ReactiveSystem<OverworldEntity>
    {
        private OverworldActionContext overworldAction;
        private List<OverworldActionEntity> deploymentActions = new List<OverworldActionEntity>();

        public OverworldPlayerDeploymentSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworldAction = contexts.overworldAction;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.Path.Added()
            );
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Reacts when a path is added to a live, deployed, player-controllable entity.
            return !entity.isDestroyed && entity.isPlayerControllable && entity.isDeployed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                var entityPersistent = IDUtility.GetLinkedPersistentEntity(entities[i]);

                // Only the entity linked to the player base's persistent entity is processed.
                if (entityPersistent == null || !entityPersistent.isPlayerBase)
                    continue;

                // Gathers the owner's actions whose linked data requires deployment into the
                // shared buffer, which is cleared for each entity.
                var actionEntities = overworldAction.GetEntitiesWithOverworldOwner(entity.id.id);
                deploymentActions.Clear();

                foreach (var actionEntity in actionEntities)
                {
                    if (!actionEntity.hasDataLinkOverworldAction || !actionEntity.dataLinkOverworldAction.data.requiresDeployment)
                        continue;

                    deploymentActions.Add(actionEntity);
                }
            }
        }
    }

    public class OverworldActionActivationLink : ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionActivationLink(Contexts contexts) : base(contexts.overworldAction)
        {
        }

        protected override ICollector<OverworldActionEntity> GetTrigger(IContext<OverworldActionEntity> context)
        {
            // Reacts both when an action becomes active and when it stops being active.
            return context.CreateCollector(
                OverworldActionMatcher.Active.AddedOrRemoved()
            );
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
            return entity.hasDataKeyOverworldAction && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldActionEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                // Disabled actions and actions without an ID are skipped, since the view is
                // notified by ID.
                if (!entity.isEnabled || !entity.hasId)
                    continue;
                CIViewOverworldProcess.ins.OnActionChanged(entity.id.id);
            }
        }
    }

    public class OverworldActionCreationLink : ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionCreationLink(Contexts contexts) : base(contexts.overworldAction)
        {
        }

        protected override ICollector<OverworldActionEntity> GetTrigger(IContext<OverworldActionEntity> context)
        {
            // Reacts when an action first gets its data key, so the process view learns of newly
            // created actions.
            return context.CreateCollector(
                OverworldActionMatcher.DataKeyOverworldAction.Added()
            );
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
            return entity.hasDataKeyOverworldAction;
        }

        protected override void Execute(List<OverworldActionEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                CIViewOverworldProcess.ins.OnActionChanged(entity.id.id);
            }
        }
    }
}
