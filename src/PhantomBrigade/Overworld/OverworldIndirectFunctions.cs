/*
 * Event- and ability-driven overworld operations that act on entities outside the regular systems.
 * They cover an emergency retreat of the player base to the nearest friendly resupply site,
 * swapping an entity's view asset, spawning an entity from event spawn data, and moving pilots
 * from a target to the player base. Each function validates its inputs first, logging and
 * returning without changes when one is missing. StartRetreat caches a resupply-site group and
 * fills a shared entity buffer, and TransferPilotsFromTarget reuses a shared ID list, so these
 * functions keep static state between calls. Spawned entities are recorded by lookup key in the
 * context's event-in-progress spawn table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.AIOverworld;
using Entitas;

namespace PhantomBrigade.Overworld
{
    public static class OverworldIndirectFunctions
    {
        /// <summary>
        /// Resupply-site group, created on the first call to StartRetreat and kept for later calls.
        /// </summary>
        static IGroup<OverworldEntity> overworldGroupResupply;
        /// <summary>
        /// Shared buffer filled by the group query in StartRetreat; its contents are replaced on
        /// every call.
        /// </summary>
        static List<OverworldEntity> overworldEntityBuffer = new List<OverworldEntity>();

        public static void StartRetreat()
        {
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            if (playerBase == null)
            {
                Debug.LogWarning("Failed to retreat to resupply point: base missing");
                return;
            }

            GameContext contextGame = Contexts.sharedInstance.game;
            // Retreat runs only in the overworld game state; with no current-state component it is
            // refused as well.
            if (!contextGame.hasGameControllerStateCurrent || contextGame.gameControllerStateCurrent.s != "overworld")
            {
                Debug.LogWarning("Failed to retreat to resupply point: the current state is not overworld");
                return;
            }

            OverworldEntity entityPlayerBase = IDUtility.playerBaseOverworld;
            Vector3 positionPlayerBase = entityPlayerBase.position.v;

            OverworldContext contextOverworld = Contexts.sharedInstance.overworld;
            // An existing countdown means a retreat is already running; a second start would
            // replace its countdown.
            if (contextOverworld.hasSimulationLockCountdown)
            {
                Debug.LogWarning("Failed to retreat to resupply point: already under countdown");
                return;
            }

            if (overworldGroupResupply == null)
                overworldGroupResupply = contextOverworld.GetGroup(OverworldMatcher.ResupplySite);
            var resupplyPoints = overworldGroupResupply.GetEntities(overworldEntityBuffer);
            OverworldEntity targetPoint = null;
            // The search starts with a cutoff of 100000, so a site at or beyond that distance is
            // never chosen, even if it is the only candidate.
            float targetPointDistance = 100000f;
            string targetProvinceKey = null;
            Vector3 targetPointPosition = Vector3.zero;

            foreach (var point in resupplyPoints)
            {
                if (point.isHidden || point.isDestroyed)
                    continue;

                var pointPersistent = IDUtility.GetLinkedPersistentEntity(point);
                if (pointPersistent == null)
                    continue;

                // Only live sites whose persistent entity belongs to Phantoms qualify.
                if (pointPersistent.isDestroyed || pointPersistent.faction.s != "Phantoms")
                    continue;

                var focus = point.position.v;
                var provinceKey = DataHelperProvince.GetProvinceKeyAtEntity(point);
                var provincePersistent = IDUtility.GetPersistentEntity(provinceKey);
                if (provincePersistent == null)
                    continue;

                var provinceData = IDUtility.GetLinkedOverworldEntity(provincePersistent).dataLinkOverworldProvince.data;

                // The site's province must also be Phantoms-held unless its data disables
                // escalation, e.g. a site in an enemy province with escalation disabled is still
                // accepted.
                if (provincePersistent.faction.s != "Phantoms" && !provinceData.escalationDisabled)
                    continue;

                float distance = Vector3.Distance(focus, positionPlayerBase);
                // Strict less-than keeps the first site found when two are equally close.
                if (distance < targetPointDistance)
                {
                    targetPointDistance = distance;
                    targetPoint = point;
                    targetProvinceKey = provinceKey;
                    targetPointPosition = focus;
                }
            }

            if (targetPoint == null)
            {
                Debug.LogWarning($"Failed to retreat: no destination found out of {resupplyPoints.Count} entities checked");
                return;
            }

            // -- Emergency retreat, trigger effects to inform the player that the jump has been initiated

            PostprocessingHelper.SetBlackoutTarget(1f, true);
            PostprocessingHelper.SetBlackoutTarget(0f, false);
            AudioUtility.CreateAudioSyncUpdate("gameover");

            GameCameraSystem.SetLookTargetPosition(targetPointPosition);

            // -- Teleport the player entity to the destination

            OverworldUtility.StopMovement(entityPlayerBase);
            // The base is moved at once but left undeployed, cloaked and hidden, so it stays out
            // of play while the countdown below runs.
            entityPlayerBase.isDeployed = false;
            entityPlayerBase.isCloaked = true;
            entityPlayerBase.isHidden = true;
            entityPlayerBase.ReplacePosition(targetPointPosition);
            entityPlayerBase.isPositionUnchecked = true;

            // -- Reset some states

            OverworldUtility.RemoveMemoryFloat(playerBase, "world_resupply_active");

            // Pending resupply-destination actions are ended and destroyed, and
            // world_resupply_target is cleared from each one's target site, so no earlier resupply
            // trip continues after the jump.
            foreach (var actionResupply in Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction("resupply_destination"))
            {
                OverworldActionUtility.OnActionEnded(actionResupply);
                actionResupply.isDestroyed = true;

                if (actionResupply.hasPersistentTarget)
                {
                    var pointTarget = IDUtility.GetPersistentEntity(actionResupply.persistentTarget.persistentID);
                    if (pointTarget != null)
                    {
                        OverworldUtility.RemoveMemoryFloat(pointTarget, "world_resupply_target");
                    }
                }
            }

            // -- Start a timed delay so that the player doesn't instantly jump to the target undetected

            float distanceFull = Vector3.Distance(positionPlayerBase, targetPointPosition);
            var distanceRange = DataShortcuts.overworld.retreatDurationDistances;
            float distanceFactor = UtilityMath.RemapTo01(distanceFull, distanceRange.x, distanceRange.y);
            // Worked example with illustrative settings: base 20, distance range 100 to 500,
            // from-distance 60 and a jump of 300 give factor 0.5 and duration 20 + 0.5 * 60 = 50;
            // the clamp below then bounds any result to 10 to 300.
            float duration = DataShortcuts.overworld.retreatDurationBase + distanceFactor * DataShortcuts.overworld.retreatDurationFromDistance;
            duration = Mathf.Clamp(duration, 10f, 300f);

            Debug.LogWarning($"Successfully initiated retreat to resupply site {IDUtility.ToLog(targetPoint)} in province {targetProvinceKey}" +
                $" | Duration: {duration} | Base: {DataShortcuts.overworld.retreatDurationBase} | Distance (full, to factor, to added duration): {distanceFull} / {distanceFactor} / {distanceFactor * DataShortcuts.overworld.retreatDurationFromDistance}");
            // The countdown runs with the simulation at scale 50 and 1 stored as the backup scale,
            // so the wait passes quickly in real time; the player base is then selected.
            contextOverworld.ReplaceSimulationLockCountdown(duration);
            contextOverworld.ReplaceSimulationTimeScaleBackUp(1f);
            contextOverworld.ReplaceSimulationTimeScale(50f);
            contextOverworld.ReplaceSelectedEntity(IDUtility.playerBaseOverworld.id.id);
            CIViewOverworldState.ins.RefreshHolderVisibility();
        }

        public static void ChangeTargetView(OverworldEntity target, string assetKey)
        {
            if (target == null)
            {
                Debug.LogError($"ChangeTargetView | Event function failed due to missing overworld entity target");
                return;
            }
            var targetPersistent = IDUtility.GetLinkedPersistentEntity(target);
            if (targetPersistent == null)
            {
                Debug.LogError($"ChangeTargetView | Event function failed due to missing persistent entity ({target.ToStringNullCheck()})");
                return;
            }
            if (assetKey == null)
            {
                Debug.LogError($"ChangeTargetView | Event function failed due to invalid asset key argument");
                return;
            }

            string assetPath = $"Content/Overworld/{assetKey}";
            // The prefab is loaded only to confirm that it exists under Resources; the entity
            // stores the path string, e.g. key radar_site becomes Content/Overworld/radar_site.
            var assetObject = Resources.Load<GameObject>(assetPath);
            if (assetObject == null)
            {
                Debug.LogError($"ChangeTargetView | Event function failed: unable to find an asset using the path: {assetPath}");
                return;
            }
            target.ReplaceAsset(assetPath);
            Debug.Log($"Changing the view asset on entity: {IDUtility.ToLog(target)} | Asset key: {assetKey} | Full path: {assetPath}");
        }

        public static void CreateOverworldEntity(OverworldEntity source, OverworldEntity target, DataBlockOverworldEventSpawnData spawnData, string context)
        {
            if (spawnData == null)
            {
                Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} | No spawn data provided, can't proceed");
                return;
            }
            string lookupKey = spawnData.spawnLookupKey;
            if (string.IsNullOrEmpty(lookupKey))
            {
                Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | No spawn data provided, can't proceed");
                return;
            }

            string provinceKey = null;
            // The spawn province comes from the location provider: SourceProvince uses the player
            // base's province, TargetProvince uses the target's, and SpecificProvince uses the key
            // in the spawn data.
            if (spawnData.locationProvider == OverworldEventSpawnLocationProvider.SourceProvince)
            {
                OverworldEntity overworldEntitySource = IDUtility.playerBaseOverworld;
                if (overworldEntitySource == null)
                {
                    Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | Sourcing province from source - provided source is null");
                    return;
                }
                provinceKey = DataHelperProvince.GetProvinceKeyAtEntity(overworldEntitySource);
            }
            else if (spawnData.locationProvider == OverworldEventSpawnLocationProvider.TargetProvince)
            {
                if (target == null)
                {
                    Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | Sourcing province from target - provided target is null");
                    return;
                }
                provinceKey = DataHelperProvince.GetProvinceKeyAtEntity(target);
            }
            else if (spawnData.locationProvider == OverworldEventSpawnLocationProvider.SpecificProvince)
            {
                provinceKey = spawnData.provinceKey;
            }

            OverworldEntity overworldEntityProvinceSpawning = IDUtility.GetOverworldEntity(provinceKey);
            if (overworldEntityProvinceSpawning == null)
            {
                Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | Province key {provinceKey} didn't return an entity");
                return;
            }
            var provinceData = overworldEntityProvinceSpawning.dataLinkOverworldProvince.data;

            // The custom flag selects the profile embedded in the spawn data; otherwise the
            // profile is looked up by key. Either route can yield null.
            DataContainerOverworldSiteGenerationSettings profile = (spawnData.generationProfileCustom) ? 
                (spawnData.generationProfile) : (DataMultiLinker<DataContainerOverworldSiteGenerationSettings>.GetEntry(spawnData.generationProfileKey, true));

            if (profile == null)
            {
                Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | Failed due to spawn data failing to reference or embed generation profile");
                return;
            }

            // The profile's site tags drive what is spawned within the province; a null result
            // ends the function without a log.
            OverworldEntity spawnedEntity = OverworldUtility.InstantiateFromTagsInProvince(overworldEntityProvinceSpawning, profile.siteTags, spawnData.spawnGroupKey, spawnData.faction, null, null);
            if (spawnedEntity == null)
                return;

            OverworldContext contextOverworld = Contexts.sharedInstance.overworld;
            PersistentContext contextPersistent = Contexts.sharedInstance.persistent;
            PersistentEntity spawnedEntityPersistent = IDUtility.GetLinkedPersistentEntity(spawnedEntity);
            int spawnedEntityPersistentID = spawnedEntityPersistent.id.id;
            OverworldUtility.ApplyEventMemoryChangeFloat(spawnedEntityPersistent, spawnData.memoryChanges);

            if (spawnData.intel != null)
            {
                spawnedEntity.isPlayerKnown = spawnData.intel.known;
                spawnedEntity.isPlayerRecognized = spawnData.intel.recognized;
            }

            // Designation needs a province at war: the entity becomes known, recognized, in vision
            // and intel-locked at its spawn position, and any speed limit is halved, e.g. 10
            // becomes 5.
            if (spawnData.flags != null && spawnData.flags.isWarObjective)
            {
                if (contextOverworld.hasProvinceAtWar)
                {
                    spawnedEntity.isWarObjective = true;
                    spawnedEntity.isPlayerKnown = true;
                    spawnedEntity.isPlayerRecognized = true;
                    spawnedEntity.isInPlayerVisionRange = true;
                    spawnedEntity.isIntelLocked = true;
                    spawnedEntity.ReplacePositionDetectedLast(spawnedEntity.position.v);
                    if (spawnedEntity.hasMovementSpeedLimit)
                        spawnedEntity.ReplaceMovementSpeedLimit(spawnedEntity.movementSpeedLimit.f * 0.5f);

                    OverworldUtility.SetMemoryFloat(spawnedEntityPersistent, "world_auto_war_objective", 1f);
                    Debug.Log($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | {IDUtility.ToLog(spawnedEntity)}: Designated as war objective!");
                }
                else
                {
                    Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | Can't designate as war objective, no war is ongoing");
                }
            }

            // Battle sites get the same visibility treatment during a war, but no speed change.
            if (spawnedEntity.hasBattleSite)
            {
                if (contextOverworld.hasProvinceAtWar)
                {
                    spawnedEntity.isPlayerKnown = true;
                    spawnedEntity.isPlayerRecognized = true;
                    spawnedEntity.isInPlayerVisionRange = true;
                    spawnedEntity.isIntelLocked = true;
                    spawnedEntity.ReplacePositionDetectedLast(spawnedEntity.position.v);

                    OverworldUtility.SetMemoryFloat(spawnedEntityPersistent, "world_auto_war_battlesite", 1f);
                    Debug.Log($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | {IDUtility.ToLog(spawnedEntity)}: Designated as war battle site!");
                }
                else
                {
                    Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | Can't designate as war battle site, no war is ongoing");
                }
            }

            // Without the component a new table is created, and the replace below stores the table
            // on the context in either case.
            var lookupDictionaryEventSpawns = (contextOverworld.hasEventInProgressSpawns) ?
                (contextOverworld.eventInProgressSpawns.persistentIDs) : (new Dictionary<string, int>());

            // Reusing a key overwrites its ID, e.g. a key that held 17 now holds the new entity's
            // ID, so only the latest spawn stays reachable by that key.
            if (lookupDictionaryEventSpawns.ContainsKey(lookupKey))
            {
                Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | " +
                    $"Spawn lookup key has been used more than once and will now point to ID {spawnedEntityPersistentID} instead of {lookupDictionaryEventSpawns[lookupKey]}");
                lookupDictionaryEventSpawns[lookupKey] = spawnedEntityPersistentID;
            }
            else
            { 
                lookupDictionaryEventSpawns.Add(lookupKey, spawnedEntityPersistentID);
            }
            contextOverworld.ReplaceEventInProgressSpawns(lookupDictionaryEventSpawns);

            // Blueprints tagged role_patrol get the patrol state machine, and their spawn position
            // is kept on the blackboard under spawn_origin.
            if (spawnedEntity.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains("role_patrol"))
            {
                Debug.LogWarning($"{nameof(CreateOverworldEntity)} | {context} / {lookupKey} | {IDUtility.ToLog(spawnedEntity)}: Designated as a patrol");

                spawnedEntity.isPatrolSquad = true;
                spawnedEntity.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), PhantomBrigade.AI.FastFSM.InvalidID, 0);
                spawnedEntity.agentDataBlackboard.vectorData["spawn_origin"] = spawnedEntity.position.v;
            }
        }

        private static List<int> pilotsTransferred = new List<int>();

        public static void TransferPilotsFromTarget(OverworldEntity target)
        {
            var targetPersistent = IDUtility.GetLinkedPersistentEntity(target);
            var playerBase = IDUtility.playerBasePersistent;

            if (playerBase == null || targetPersistent == null)
            {
                Debug.LogError($"TransferTargetPilotsToBase | Event function failed due to missing base ({playerBase.ToStringNullCheck()}) or target ({targetPersistent.ToStringNullCheck()})");
                return;
            }

            // Don't leave behind pilot ejected while the entity was produced but wasn't transferred yet
            if (target.isProducer && target.dataLinkOverworldEntityBlueprint.data.productionProcessed.eventsOnCompletion.Contains("create_pilot"))
            {
                target.ReplaceProductionOutputStored(0);
            }

            // Duplicate virtual pilots for the player
            if (targetPersistent.hasVirtualPilotGroup)
            {
                var groupDescriptions = targetPersistent.virtualPilotGroup.descriptions;
                foreach (var description in groupDescriptions)
                {
                    // With countRandom the count is drawn from countMin to countMax inclusive,
                    // because the int Range upper bound is exclusive; e.g. 1 and 3 give 1, 2 or 3.
                    // Otherwise exactly countMin pilots are made.
                    int countPilot = (description.countRandom) ? (UnityEngine.Random.Range(description.countMin, description.countMax + 1)) : (description.countMin);

                    for (int i = 0; i < countPilot; i++)
                    {
                        string nameInternal = UnitUtilities.GetSafePersistentInternalName("pilot");
                        var entity = UnitUtilities.CreatePilotEntity(false, "Phantoms", nameInternal);
                        // New pilots are parented to the target first, so the pass below can move
                        // them to the base together with preexisting pilots if they pass its
                        // filters.
                        entity.ReplaceEntityLinkPersistentParent(targetPersistent.id.id);
                        Debug.LogWarning($"Transferring newly created pilot {IDUtility.ToLog(entity)} to persistent parent {IDUtility.ToLog(playerBase)}");
                    }
                }
            }

            // Move existing pilots to the player
            pilotsTransferred.Clear();
            // IDs are gathered first and reparented in a second loop, so the parent-index set
            // being enumerated is not altered during the loop.
            var pilots = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(targetPersistent.id.id);
            foreach (var pilot in pilots)
            {
                // Destroyed, deceased and untagged children stay with the target; ejected pilots
                // are recovered and moved.
                if (pilot.isDestroyed || !pilot.isPilotTag || pilot.isDeceased)
                    continue;

                if (pilot.isEjected)
                    pilot.isEjected = false;

                pilotsTransferred.Add(pilot.id.id);
            }

            foreach (int pilotID in pilotsTransferred)
            {
                PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotID);
                pilot.ReplaceEntityLinkPersistentParent(playerBase.id.id);
                Debug.LogWarning($"Transferring preexisting pilot {IDUtility.ToLog(pilot)} to persistent parent {IDUtility.ToLog(playerBase)}");
            }

            // The flag is raised after the move because the base's pilot roster has changed.
            Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
        }
    }
}
