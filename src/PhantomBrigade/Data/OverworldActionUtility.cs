/*
 * Creates, validates and ends overworld action entities. All creation goes through the private
 * InstantiateOverworldAction. The key-based overloads look up the blueprint and stamp the current
 * simulation time. InstantiateOverworldActionFromData first resolves owner and target from
 * instance data: player base, source, target, or in-progress event spawns and actors, optionally
 * widened to the province at that entity. Each creation runs IsOverworldActionPossible, which
 * blocks the action unless it is restored from a save. OnActionCompleted marks completion and then
 * calls OnActionEnded, which clears the owner's deployment flag and removes event keys stored at
 * creation. State is shared through Contexts.sharedInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PhantomBrigade.Overworld;

namespace PhantomBrigade.Data
{
    public static class OverworldActionUtility
    {
        /// <summary>
        /// Sets progress to 1 and isCompleted before the end logic runs, so a completed action can
        /// be told apart from one ended through OnActionEnded alone. The completion sound plays
        /// only when the linked data is a DataContainerOverworldAction with a non-empty
        /// onCompleteEvent.
        /// </summary>
        public static void OnActionCompleted(OverworldActionEntity overworldAction)
        {
            overworldAction.ReplaceProgress(1f);
            overworldAction.isCompleted = true;

            if (overworldAction.hasDataLinkOverworldAction)
                if (overworldAction.dataLinkOverworldAction.data is DataContainerOverworldAction action &&
                    action.audio != null && !string.IsNullOrEmpty(action.audio.onCompleteEvent))
                {
                    AudioUtility.CreateAudioEvent(action.audio.onCompleteEvent);
                }

            OnActionEnded(overworldAction);
        }

        /// <summary>
        /// Deactivates the action and reverses its effects on owner and target. It reads
        /// dataLinkOverworldAction without checking for it, so the action must carry that link when
        /// it has an owner or target.
        /// </summary>
        public static void OnActionEnded(OverworldActionEntity overworldAction)
        {
            overworldAction.isActive = false;

            if (overworldAction.hasOverworldOwner)
            {
                var ownerOverworld = IDUtility.GetOverworldEntity(overworldAction.overworldOwner.overworldID);

                // Deployment is shared per owner. The owner stays deployed while any other action
                // of the same owner that requires deployment is neither completed nor destroyed.
                // Example: actions A and B both require deployment. Ending A while B is unfinished
                // leaves isDeployed true; ending B after A has completed clears it.
                if (overworldAction.dataLinkOverworldAction.data.requiresDeployment)
                {
                    if (overworldAction.hasOverworldOwner && ownerOverworld.isDeployed)
                    {
                        var contextOverworldAction = Contexts.sharedInstance.overworldAction;

                        var actions = contextOverworldAction.GetEntitiesWithOverworldOwner(overworldAction.overworldOwner.overworldID);
                        bool alreadyActive = false;
                        // Compares by reference to skip the action being ended, which still
                        // carries the same owner ID at this point.
                        foreach (var action in actions)
                        {
                            if (action != overworldAction)
                                if (action.hasDataLinkOverworldAction)
                                    if (action.dataLinkOverworldAction.data.requiresDeployment)
                                        if (!action.isCompleted && !action.isDestroyed)
                                            alreadyActive = true;
                        }

                        if (!alreadyActive)
                            ownerOverworld.isDeployed = false;
                    }
                }

                // The key was stored at creation when the triggering event listed this blueprint
                // in resetCompletionOnOwner. Here that event key is removed from the owner's
                // completion history.
                if (overworldAction.hasOverworldOwnerEventReset)
                {
                    var eventKey = overworldAction.overworldOwnerEventReset.key;
                    OverworldUtility.RemoveFromEventCompletionHistory(ownerOverworld, eventKey);
                }
            }

            if (overworldAction.hasOverworldTarget)
            {
                var targetOverworld = IDUtility.GetOverworldEntity(overworldAction.overworldTarget.overworldID);

                // The target is flagged for an event availability refresh only while the game
                // state is "overworld"; in any other state nothing is set.
                if (overworldAction.dataLinkOverworldAction.data.refreshTargetOnTermination)
                {
                    if (IDUtility.IsGameState("overworld"))
                        targetOverworld.isEventAvailabilityRefresh = true;
                }

                // Same removal as for the owner, using the key stored from
                // resetCompletionOnTarget.
                if (overworldAction.hasOverworldTargetEventReset)
                {
                    var eventKey = overworldAction.overworldTargetEventReset.key;
                    OverworldUtility.RemoveFromEventCompletionHistory(targetOverworld, eventKey);
                }
            }
        }

        /// <summary>
        /// The base overloads use the player base as owner and the key overloads look up the
        /// blueprint first. All of them end in the entity-and-blueprint overload below.
        /// </summary>
        public static bool IsOverworldActionPossibleForBase(string blueprintKey, out bool affordable, out bool unlimited)
        {
            var blueprint = DataMultiLinkerOverworldAction.GetEntry(blueprintKey);
            return IsOverworldActionPossible(IDUtility.playerBaseOverworld, blueprint, out affordable, out unlimited);
        }

        public static bool IsOverworldActionPossibleForBase(DataContainerOverworldAction blueprint, out bool affordable, out bool unlimited)
        {
            return IsOverworldActionPossible(IDUtility.playerBaseOverworld, blueprint, out affordable, out unlimited);
        }

        public static bool IsOverworldActionPossible(OverworldEntity ownerOverworld, string blueprintKey, out bool affordable, out bool unlimited)
        {
            var blueprint = DataMultiLinkerOverworldAction.GetEntry(blueprintKey);
            return IsOverworldActionPossible(ownerOverworld, blueprint, out affordable, out unlimited);
        }

        /// <summary>
        /// Returns false for a null owner or blueprint, or for an owner with no linked persistent
        /// entity. Otherwise the result depends only on the per-owner limit, because affordable is
        /// never set false in this method. Both out values start true, so they still read true on
        /// the early false returns.
        /// </summary>
        public static bool IsOverworldActionPossible(OverworldEntity ownerOverworld, DataContainerOverworldAction blueprint, out bool affordable, out bool unlimited)
        {
            affordable = true;
            unlimited = true;

            if (ownerOverworld == null || blueprint == null)
                return false;

            // Prevent starting if the owner overworld somehow doesn't exist anymore
            var ownerPersistent = IDUtility.GetLinkedPersistentEntity(ownerOverworld);
            if (ownerPersistent == null)
                return false;

            // A positive cost only logs a warning; it neither blocks the action nor changes
            // affordable.
            if (blueprint.cost > 0)
            {
                Debug.LogWarning($"Overworld action {blueprint.key} defines cost {blueprint.cost}: this functionality has been deprecated, make sure to move cost to context creating the action");
            }

            // Counts existing action entities with this blueprint key and the same owner ID,
            // without filtering on isActive or isCompleted. Example: with limitPerOwner 2 and two
            // such entities, actions is 2, so unlimited becomes false and the result is false. A
            // limit of 0 or less skips the count.
            if (blueprint.limitPerOwner > 0)
            {
                int ownerOverworldID = ownerOverworld.id.id;

                int actions = 0;
                var actionEntities = Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction(blueprint.key);
                foreach (var actionEntity in actionEntities)
                {
                    if (actionEntity.overworldOwner.overworldID == ownerOverworldID)
                    {
                        actions++;
                    }
                }

                if (actions >= blueprint.limitPerOwner)
                    unlimited = false;
            }

            return affordable && unlimited;
        }

        /// <summary>
        /// A null or empty list returns at once. Each entry is created on its own, so a failed
        /// entry only logs a warning and the rest still run.
        /// </summary>
        public static void InstantiateOverworldActionsFromData(OverworldEntity source, OverworldEntity target, List<DataBlockOverworldActionInstanceData> actionsCreated)
        {
            if (actionsCreated == null || actionsCreated.Count <= 0)
                return;

            foreach (var data in actionsCreated)
            {
                InstantiateOverworldActionFromData(source, target, data);
            }
        }

        /// <summary>
        /// Resolves owner and target from instanceData, applies duration overrides, then creates
        /// the action. Every failure logs a warning and returns without creating an entity.
        /// </summary>
        public static void InstantiateOverworldActionFromData(OverworldEntity source, OverworldEntity target, DataBlockOverworldActionInstanceData instanceData)
        {
            if (instanceData == null)
            {
                Debug.LogWarning("InstantiateOverworldActionFromData | Failed due to instance data not being found using key");
                return;
            }

            var actionKey = instanceData.key;
            var actionBlueprint = DataMultiLinkerOverworldAction.GetEntry(actionKey, false);
            if (actionBlueprint == null)
            {
                Debug.LogWarning($"InstantiateOverworldActionFromData | Failed due to invalid action key {actionKey}");
                return;
            }

            var contextOverworld = Contexts.sharedInstance.overworld;
            var contextPersistent = Contexts.sharedInstance.persistent;

            #region Query

            // -- Find overworld entity owner

            OverworldEntity ownerOverworld = null;
            bool ownerProvince = false;
            // Marks the owner modes that are widened to a province once the base entity is found.
            // Player is not listed, so ownerProvince stays false for it.
            switch (instanceData.owner)
            {
                case ActionOwnerProvider.Source:
                case ActionOwnerProvider.Target:
                case ActionOwnerProvider.Spawn:
                case ActionOwnerProvider.ActorSite:
                    ownerProvince = false;
                    break;
                case ActionOwnerProvider.SourceProvince:
                case ActionOwnerProvider.TargetProvince:
                case ActionOwnerProvider.SpawnProvince:
                case ActionOwnerProvider.ActorSiteProvince:
                    ownerProvince = true;
                    break;
            }

            if (instanceData.owner == ActionOwnerProvider.Player)
            {
                ownerOverworld = IDUtility.playerBaseOverworld;
            }
            else if (instanceData.owner == ActionOwnerProvider.Source || instanceData.owner == ActionOwnerProvider.SourceProvince)
            {
                ownerOverworld = source;
            }
            else if (instanceData.owner == ActionOwnerProvider.Target || instanceData.owner == ActionOwnerProvider.TargetProvince)
            {
                ownerOverworld = target;
            }
            else if (instanceData.owner == ActionOwnerProvider.Spawn || instanceData.owner == ActionOwnerProvider.SpawnProvince)
            {
                // Spawn and actor owners come from the event-in-progress dictionaries on the
                // overworld context, which map ownerKey to a persistent ID. A missing component,
                // an empty key or an absent entry aborts creation.
                var inProgressSpawns = contextOverworld.hasEventInProgressSpawns ? contextOverworld.eventInProgressSpawns.persistentIDs : null;
                if (inProgressSpawns == null || string.IsNullOrEmpty(instanceData.ownerKey) || !inProgressSpawns.ContainsKey(instanceData.ownerKey))
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find owner: no overworld entity spawns or failed to find spawn with key of {instanceData.ownerKey}\n{instanceData}");
                    return;
                }

                int spawnPersistentID = inProgressSpawns[instanceData.ownerKey];
                // Maps the persistent ID back to its overworld entity; a null result is caught by
                // the owner check below.
                var spawnOverworldEntity = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(spawnPersistentID));
                ownerOverworld = spawnOverworldEntity;
            }
            else if (instanceData.owner == ActionOwnerProvider.ActorSite || instanceData.owner == ActionOwnerProvider.ActorSiteProvince)
            {
                var inProgressActors = contextOverworld.hasEventInProgressActorWorld ? contextOverworld.eventInProgressActorWorld.persistentIDs : null;
                if (inProgressActors == null || string.IsNullOrEmpty(instanceData.ownerKey) || !inProgressActors.ContainsKey(instanceData.ownerKey))
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find owner: no overworld entity actors or failed to find actor with key of {instanceData.ownerKey}\n{instanceData}");
                    return;
                }

                int spawnPersistentID = inProgressActors[instanceData.ownerKey];
                var spawnOverworldEntity = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(spawnPersistentID));
                ownerOverworld = spawnOverworldEntity;
            }

            // Province modes swap the found entity for the province entity at its position.
            // Example: SourceProvince takes source, reads the province key at its position and
            // looks up that province's overworld entity. A source without a position aborts.
            if (ownerProvince)
            {
                if (ownerOverworld != null && ownerOverworld.hasPosition)
                {
                    string ownerProvinceKey = DataHelperProvince.GetProvinceKeyAtEntity(ownerOverworld);
                    ownerOverworld = IDUtility.GetOverworldEntity(ownerProvinceKey);
                }
                else
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find owner province since precursor owner is missing or lacks position\n{instanceData}");
                    return;
                }
            }

            // Catches owners that are still null, such as a null source or target argument, or an
            // owner value none of the branches above matched.
            if (ownerOverworld == null)
            {
                Debug.LogWarning($"CreateOverworldAction | Failed to find overworld owner\n{instanceData}");
                return;
            }

            // -- Find overworld entity target

            OverworldEntity targetOverworld = null;
            PersistentEntity targetPersistent = null;
            bool targetProvince = false;
            // Same province widening as for the owner, with Base added. ActorUnit and ActorPilot
            // resolve only a persistent entity.
            switch (instanceData.target)
            {
                case ActionTargetProvider.Base:
                case ActionTargetProvider.Source:
                case ActionTargetProvider.Target:
                case ActionTargetProvider.Spawn:
                case ActionTargetProvider.ActorSite:
                case ActionTargetProvider.ActorUnit:
                case ActionTargetProvider.ActorPilot:
                    targetProvince = false;
                    break;
                case ActionTargetProvider.BaseProvince:
                case ActionTargetProvider.SourceProvince:
                case ActionTargetProvider.TargetProvince:
                case ActionTargetProvider.SpawnProvince:
                case ActionTargetProvider.ActorSiteProvince:
                    targetProvince = true;
                    break;
            }

            if (instanceData.target == ActionTargetProvider.Base || instanceData.target == ActionTargetProvider.BaseProvince)
            {
                targetOverworld = IDUtility.playerBaseOverworld;
            }
            else if (instanceData.target == ActionTargetProvider.Source || instanceData.target == ActionTargetProvider.SourceProvince)
            {
                targetOverworld = source;
            }
            else if (instanceData.target == ActionTargetProvider.Target || instanceData.target == ActionTargetProvider.TargetProvince)
            {
                targetOverworld = target;
            }
            else if (instanceData.target == ActionTargetProvider.Spawn || instanceData.target == ActionTargetProvider.SpawnProvince)
            {
                var inProgressSpawns = contextOverworld.hasEventInProgressSpawns ? contextOverworld.eventInProgressSpawns.persistentIDs : null;
                if (inProgressSpawns == null || string.IsNullOrEmpty(instanceData.targetKey) || !inProgressSpawns.ContainsKey(instanceData.targetKey))
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find target: no overworld entity spawns or failed to find spawn with key of {instanceData.targetKey}\n{instanceData}");
                    return;
                }

                // Spawn and actor-site targets keep both the persistent entity and its linked
                // overworld entity, and both are attached to the action.
                int spawnPersistentID = inProgressSpawns[instanceData.targetKey];
                targetPersistent = IDUtility.GetPersistentEntity(spawnPersistentID);
                targetOverworld = IDUtility.GetLinkedOverworldEntity(targetPersistent);
            }
            else if (instanceData.target == ActionTargetProvider.ActorSite || instanceData.target == ActionTargetProvider.ActorSiteProvince)
            {
                var inProgressActors = contextOverworld.hasEventInProgressActorWorld ? contextOverworld.eventInProgressActorWorld.persistentIDs : null;
                if (inProgressActors == null || string.IsNullOrEmpty(instanceData.targetKey) || !inProgressActors.ContainsKey(instanceData.targetKey))
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find target: no overworld entity actors or failed to find actor with key of {instanceData.targetKey} can't be found\n{instanceData}");
                    return;
                }

                int spawnPersistentID = inProgressActors[instanceData.targetKey];
                targetPersistent = IDUtility.GetPersistentEntity(spawnPersistentID);
                targetOverworld = IDUtility.GetLinkedOverworldEntity(targetPersistent);
            }
            else if (instanceData.target == ActionTargetProvider.ActorUnit)
            {
                // Unit and pilot actors set only targetPersistent, so the action receives a
                // persistent target alone.
                var inProgressActorUnits = contextOverworld.hasEventInProgressActorUnits ? contextOverworld.eventInProgressActorUnits.persistentIDs : null;
                if (inProgressActorUnits == null || string.IsNullOrEmpty(instanceData.targetKey) || !inProgressActorUnits.ContainsKey(instanceData.targetKey))
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find target: no unit actors or failed to find actor with key of {instanceData.targetKey}\n{instanceData}");
                    return;
                }

                int spawnPersistentID = inProgressActorUnits[instanceData.targetKey];
                targetPersistent = IDUtility.GetPersistentEntity(spawnPersistentID);
            }
            else if (instanceData.target == ActionTargetProvider.ActorPilot)
            {
                var inProgressActorPilots = contextOverworld.hasEventInProgressActorPilots ? contextOverworld.eventInProgressActorPilots.persistentIDs : null;
                if (inProgressActorPilots == null || string.IsNullOrEmpty(instanceData.targetKey) || !inProgressActorPilots.ContainsKey(instanceData.targetKey))
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find target: no pilot actors or failed to find actor with key of {instanceData.targetKey}\n{instanceData}");
                    return;
                }

                int spawnPersistentID = inProgressActorPilots[instanceData.targetKey];
                targetPersistent = IDUtility.GetPersistentEntity(spawnPersistentID);
            }

            // Widening runs after the lookup, so for ActorSiteProvince the overworld target
            // becomes the province while targetPersistent still points at the actor.
            if (targetProvince)
            {
                if (targetOverworld != null && targetOverworld.hasPosition)
                {
                    string targetProvinceKey = DataHelperProvince.GetProvinceKeyAtEntity(targetOverworld);
                    targetOverworld = IDUtility.GetOverworldEntity(targetProvinceKey);
                }
                else
                {
                    Debug.LogWarning($"CreateOverworldAction | Failed to find target province since precursor target is missing or lacks position\n{instanceData}");
                    return;
                }
            }

            // Player is exempt: no branch above handles it, so both targets stay null and the
            // action is created with no target. Every other mode needs at least one target.
            if (instanceData.target != ActionTargetProvider.Player && targetOverworld == null && targetPersistent == null)
            {
                Debug.LogWarning($"CreateOverworldAction | Failed to find overworld or persistent target\n{instanceData}");
                return;
            }

            #endregion

            #region Overrides

            float? timeDurationOverride = null;
            // Overrides apply only to timed blueprints, and an absolute durationOverride wins over
            // durationMultiplier. Example: a blueprint duration of 10 with multiplier 1.5 and no
            // override gives 15.
            if (actionBlueprint.time != null)
            {
                if (instanceData.durationOverride != null)
                {
                    timeDurationOverride = instanceData.durationOverride.f;
                }
                else if (instanceData.durationMultiplier != null)
                {
                    timeDurationOverride = actionBlueprint.time.duration * instanceData.durationMultiplier.f;
                }
            }

            #endregion

            // Create timed action
            InstantiateOverworldAction(ownerOverworld, actionKey, targetOverworld, targetPersistent, durationOverride: timeDurationOverride);
        }

        /// <summary>
        /// Creates an action owned by the player base, starting at the current simulation time. A
        /// multiplier roughly equal to 1 sets no override, so the blueprint duration is used.
        /// Example: multiplier 0.5 on a duration of 8 gives an override of 4. Returns null when no
        /// blueprint matches the key.
        /// </summary>
        public static OverworldActionEntity InstantiateOverworldActionForBase(string blueprintKey, OverworldEntity targetOverworld = null, PersistentEntity targetPersistent = null, float durationMultiplier = 1f)
        {
            var blueprint = DataMultiLinkerOverworldAction.GetEntry(blueprintKey, false);
            if (blueprint == null)
            {
                Debug.LogWarning("Failed to instantiate overworld timed action due to blueprint " + blueprintKey + " not being found");
                return null;
            }

            var ownerOverworld = IDUtility.playerBaseOverworld;
            float startTime = Contexts.sharedInstance.overworld.simulationTime.f;

            float? timeDurationOverride = null;
            if (blueprint.time != null)
            {
                if (!UtilityMath.RoughlyEqual(durationMultiplier, 1f))
                {
                    timeDurationOverride = blueprint.time.duration * durationMultiplier;
                }
            }

            return InstantiateOverworldAction(ownerOverworld, blueprint, startTime, targetOverworld, targetPersistent, durationOverride: timeDurationOverride);
        }

        /// <summary>
        /// Key-based entry point with every option. It looks up the blueprint and passes the
        /// current overworld simulation time as the start time.
        /// </summary>
        public static OverworldActionEntity InstantiateOverworldAction(OverworldEntity owner, string blueprintKey, OverworldEntity targetOverworld = null, PersistentEntity targetPersistent = null, DataContainerOverworldEvent eventData = null, bool instantiateFromSave = false, float? durationOverride = null, Dictionary<string, int> resourcesInvested = null, Dictionary<string, int> chargesInvested = null)
        {
            var blueprint = DataMultiLinkerOverworldAction.GetEntry(blueprintKey, true);
            if (blueprint == null)
            {
                Debug.LogWarning("Failed to instantiate overworld timed action due to blueprint " + blueprintKey + " not being found");
                return null;
            }

            float startTime = Contexts.sharedInstance.overworld.simulationTime.f;
            return InstantiateOverworldAction(owner, blueprint, startTime, targetOverworld, targetPersistent, eventData, instantiateFromSave, durationOverride, resourcesInvested, chargesInvested);
        }

        /// <summary>
        /// The only place where action entities are built. Returns null without creating an entity
        /// when the blueprint or owner is null, when the action is not possible (unless
        /// instantiateFromSave), or when a timed action would last zero.
        /// </summary>
        private static OverworldActionEntity InstantiateOverworldAction(OverworldEntity ownerOverworld, DataContainerOverworldAction blueprint, float startTime, OverworldEntity targetOverworld = null, PersistentEntity targetPersistent = null, DataContainerOverworldEvent eventData = null, bool instantiateFromSave = false, float? durationOverride = null, Dictionary<string, int> resourcesInvested = null, Dictionary<string, int> chargesInvested = null)
        {
            if (blueprint == null)
            {
                Debug.LogWarning("Failed to instantiate overworld action due to null blueprint");
                return null;
            }

            if (ownerOverworld == null)
            {
                Debug.LogWarning("Failed to instantiate overworld action " + blueprint.key + " due to null owner");
                return null;
            }

            bool affordable;
            bool unlimited;
            // instantiateFromSave bypasses a false result, so an action is still created past the
            // per-owner limit. The check still runs and fills the out values used in the warning.
            if (!IsOverworldActionPossible(ownerOverworld, blueprint, out affordable, out unlimited) && !instantiateFromSave)
            {
                Debug.LogWarning($"Failed to instantiate overworld action {blueprint.key} for owner {ownerOverworld.ToLog()} | Insufficient funds: {!affordable} | Limit on type reached: {!unlimited}");
                return null;
            }

            bool hasTimer = blueprint.time != null;
            float actionDuration = 0f;
            if (hasTimer)
            {
                if (durationOverride != null)
                {
                    // Negative overrides clamp to 0, which the next check rejects. Example: an
                    // override of -3 becomes 0 and no entity is created.
                    actionDuration = Mathf.Max(0f, (float)durationOverride);
                }
                else
                {
                    actionDuration = blueprint.time.duration;
                }
            }

            // Only timed blueprints can fail here. Untimed ones keep duration 0 and get no
            // progress or duration components.
            if (hasTimer && UtilityMath.RoughlyEqual(actionDuration, 0f))
            {
                Debug.LogWarning($"Failed to instantiate overworld timed action {blueprint.key} for owner {ownerOverworld.ToLog()} | Duration equals 0 | Duration override used: {durationOverride}");
                return null;
            }

            var contextOverworldAction = Contexts.sharedInstance.overworldAction;
            // The entity exists in the context from here on. The key, link, owner and target
            // components added next are what the per-owner count and OnActionEnded read later.
            var newAction = contextOverworldAction.CreateEntity();

            newAction.isActive = true;
            if (hasTimer)
            {
                newAction.AddProgress(0f);
                newAction.AddDuration(actionDuration);
            }
            newAction.AddStartTime(startTime);
            newAction.AddDataKeyOverworldAction(blueprint.key);
            newAction.AddDataLinkOverworldAction(blueprint);
            newAction.AddOverworldOwner(ownerOverworld.id.id);

            // Investment dictionaries are stored only when non-empty, so an empty dictionary
            // leaves the entity without that component.
            if (resourcesInvested != null && resourcesInvested.Count > 0)
            {
                newAction.ReplaceInvestedResources(resourcesInvested);
            }

            if (chargesInvested != null && chargesInvested.Count > 0)
            {
                newAction.ReplaceInvestedCharges(chargesInvested);
            }

            if (blueprint.audio != null && !string.IsNullOrEmpty(blueprint.audio.onStartEvent))
            {
                AudioUtility.CreateAudioEvent(blueprint.audio.onStartEvent);
            }

            // Overworld and persistent targets are attached independently; an action can have
            // either, both or neither.
            if (targetOverworld != null)
                newAction.AddOverworldTarget(targetOverworld.id.id);
            if (targetPersistent != null)
                newAction.AddPersistentTarget(targetPersistent.id.id);

            // Sets the flag that OnActionEnded clears once no other unfinished
            // deployment-requiring action of this owner remains.
            if (blueprint.requiresDeployment)
            {
                ownerOverworld.isDeployed = true;
            }

            // Start changes run after the owner and targets are attached, so the entity passed in
            // already carries them.
            OverworldUtility.ApplyChangesForAction(newAction, blueprint.changesOnStart, "Start");

            // When the triggering event's reset lists contain this blueprint key, the event key is
            // stored on the action. OnActionEnded later removes that key from the owner's or
            // target's completion history.
            if (eventData != null && eventData.actions != null)
            {
                if (eventData.actions.resetCompletionOnOwner != null &&
                    eventData.actions.resetCompletionOnOwner.Contains(blueprint.key))
                {
                    newAction.ReplaceOverworldOwnerEventReset(eventData.key);
                }

                if (eventData.actions.resetCompletionOnTarget != null &&
                    eventData.actions.resetCompletionOnTarget.Contains(blueprint.key))
                {
                    newAction.ReplaceOverworldTargetEventReset(eventData.key);
                }
            }

            return newAction;
        }
    }
}
