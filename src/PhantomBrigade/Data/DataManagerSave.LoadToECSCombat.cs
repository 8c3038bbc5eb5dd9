/*
 * Restores a saved combat session from the static save container into the ECS contexts, then
 * forces combat loading and returns the UI to planning. LoadToECSCombat works in a fixed order:
 * camera, scenario lookups and timing (with the turn and step activation systems switched off),
 * scenario state collections, reactivation of those systems, combat entities built from persistent
 * units, and finally saved actions attached to those units. The two scenario unit lookup
 * dictionaries are given to the combat context before any unit loads, and the unit loop then fills
 * those same instances. If CombatLoadingSystem.TryForceExecute succeeds, the deferred setup runs,
 * and DelayedCombatLoad refreshes animations two seconds later.
 */
using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Overworld.Components;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public partial class DataManagerSave : MonoBehaviour
    {
        /// <summary>
        /// Reads the static saveName and data fields and writes straight into
        /// Contexts.sharedInstance, so the persistent units that the save names must already exist
        /// before this runs. Nothing is returned; failures along the way are logged and skipped per
        /// item. The one exception is the forced loading step near the end, which opens a dialog
        /// and stops the remaining setup.
        /// </summary>
        public static void LoadToECSCombat()
        {
            string saveName = DataManagerSave.saveName;
            DataContainerSave data = DataManagerSave.data;
            Debug.Log("Attempting to load combat data from save named " + saveName);
            // A null save container only produces the log line above; no context is touched.
            if (data == null)
            {
                return;
            }

            var contexts = Contexts.sharedInstance;
            var contextCombat = contexts.combat;
            var contextPersistent = contexts.persistent;
            var contextInput = contexts.input;

            Debug.Log("Going through combat data");
            DataContainerSavedCombat combat = data.combat;

            // The camera is switched to combat mode before the saved position, rotations and zoom
            // are applied as input overrides. Without a saved camera state, the camera keeps
            // whatever mode it already had.
            if (combat.cameraState != null)
            {
                DataBlockSavedCameraState cameraState = combat.cameraState;
                GameCameraSystem.EnableCombatCameraMode();
                GameCameraSystem.OverrideInputs(cameraState.position, cameraState.rotationY, cameraState.rotationX, cameraState.zoom);
                Debug.Log($"Loading combat camera at position {cameraState.position:F2}, rotation {cameraState.rotationX:F2}/{cameraState.rotationY:F2}, zoom {cameraState.zoom:F2}");
            }

            // Make sure that lookups for scenario states and steps are initialized before combat side can be loaded
            var scenarioStepUnitLookup = new Dictionary<string, Dictionary<int, List<int>>>();
            // These dictionaries start empty and are registered now, so the scenario components
            // exist before anything reads them. The unit loop below adds step and state entries to
            // these same local instances.
            contextCombat.ReplaceScenarioUnitLookup(scenarioStepUnitLookup);
            var scenarioStateUnitLookup = new Dictionary<string, Dictionary<int, UnitGroupsPerStateActivation>>();
            contextCombat.ReplaceScenarioUnitLookupStates(scenarioStateUnitLookup);
            // Turn and step activation processing stay off while timing and scenario state are
            // rewritten, so neither system acts on a half-restored context. Both are switched back
            // on once the scenario collections are in place.
            TurnSystem.instance.Deactivate();
            CombatScenarioStepActivationSystem.instance.Deactivate();
            contextPersistent.isCombatInProgress = true;

            // Turn length and standard time scale come from current simulation settings, not from
            // the save.
            contextCombat.ReplaceTurnLength(DataShortcuts.sim.turnLength);
            contextCombat.ReplaceSimulationStandardTimeScale(DataShortcuts.sim.timeScaleMain);
            // Simulation and prediction times, and their targets, all get the saved time, so no
            // catch-up is pending. Delta and both time scales are zero, which leaves the
            // simulation paused.
            contextCombat.ReplaceSimulationTime(combat.time);
            contextCombat.ReplaceSimulationTargetTime(combat.time);
            contextCombat.ReplaceCurrentTurn(combat.turn);
            contextCombat.ReplacePredictionTime(combat.time);
            contextCombat.ReplacePredictionTimeTarget(combat.time);
            contextCombat.ReplaceSimulationDeltaTime(0f);
            contextCombat.ReplaceSimulationTimeScale(0);
            contextCombat.ReplaceSimulationTargetTimeScale(0);

            // The selection is resolved from the saved persistent name to its linked combat
            // entity. If no linked combat entity is found, the selected-unit component is left as
            // it was.
            if (!string.IsNullOrEmpty(combat.unitSelected))
            {
                PersistentEntity linkedPerUnit = IDUtility.GetPersistentEntity(combat.unitSelected);
                CombatEntity linkedCobUnit = IDUtility.GetLinkedCombatEntity(linkedPerUnit);
                if (linkedCobUnit != null)
                {
                    contextCombat.ReplaceUnitSelected(linkedCobUnit.id.id);
                }
            }

            // A missing step key only logs a warning, and the step-current component is not
            // replaced.
            if (!string.IsNullOrEmpty(combat.stepCurrent))
            {
                contextCombat.ReplaceScenarioStepCurrent(combat.stepCurrent);
            }
            else
            {
                Debug.LogWarning("Failed to load combat scenario step - no key was saved");
            }

            // Moves the step's real-time start back by the elapsed time that was saved, so the
            // step looks as if it has already run that long. Example: unscaledTime 100 and
            // stepElapsedRealTime 30 store 70.
            contextCombat.ReplaceRealTimeAtStepStart(TimeCustom.unscaledTime - combat.stepElapsedRealTime);
            contextCombat.ReplaceDestructionCount(combat.destructionCount);
            WeatherManager.instance.UpdateDestructionCount(combat.destructionCount, true);

            if (combat.stepsStartInfo != null)
            {
                var info = new Dictionary<string, ScenarioStepStartInfo>();
                foreach (KeyValuePair<string, ScenarioStepStartInfo> kvp in combat.stepsStartInfo)
                {
                    // Each entry is rebuilt as a new ScenarioStepStartInfo from its three saved
                    // fields rather than reusing the saved object.
                    info.Add(kvp.Key, new ScenarioStepStartInfo(kvp.Value.startTime, kvp.Value.startRealtime, kvp.Value.startTurn));
                }
                contextCombat.ReplaceScenarioStepsStartInfo(info);
            }
            else
            {
                Debug.LogWarning("Failed to load combat scenario step start info - using basic defaults");
                var info = new Dictionary<string, ScenarioStepStartInfo>();
                // The fallback holds at most one entry: the current step, starting at the saved
                // time and turn, with real-time start 0. With no current step, the dictionary
                // stays empty.
                if (!string.IsNullOrEmpty(combat.stepCurrent))
                {
                    info.Add(combat.stepCurrent, new ScenarioStepStartInfo(combat.time, 0f, combat.turn));
                }
                contextCombat.ReplaceScenarioStepsStartInfo(info);
            }

            if (combat.stateValues != null)
            {
                // Copying into a SortedDictionary keeps state keys in ordinal-free default string
                // order, and the context never holds the save's own collection instance.
                var stateValues = new SortedDictionary<string, bool>(combat.stateValues);
                contextCombat.ReplaceScenarioStateValues(stateValues);
            }
            else
            {
                var stateValues = new SortedDictionary<string, bool>();
                contextCombat.ReplaceScenarioStateValues(stateValues);
            }

            if (combat.statesInScope != null)
            {
                var statesInScope = new Dictionary<string, ScenarioStateScopeMetadata>(combat.statesInScope);
                contextCombat.ReplaceScenarioStateScope(statesInScope);
            }
            else
            {
                // Even when scope data is missing, an empty dictionary is installed, so the scope
                // component is always present after loading.
                Debug.LogError("Warning! Critical omission in combat scenario save data: state scope dictionary was not provided! It is likely that scenario will not work correctly.");
                contextCombat.ReplaceScenarioStateScope(new Dictionary<string, ScenarioStateScopeMetadata>());
            }

            if (combat.stateTriggerCount != null)
            {
                var stateTriggerCount = new SortedDictionary<string, int>(combat.stateTriggerCount);
                contextCombat.ReplaceScenarioStateTriggerCounts(stateTriggerCount);
            }
            else
            {
                contextCombat.ReplaceScenarioStateTriggerCounts(new SortedDictionary<string, int>());
            }

            // Delayed calls and delayed rewards belong to the persistent context, unlike the other
            // scenario collections, which go to the combat context. A null saved value becomes an
            // empty collection.
            if (combat.stateCallsDelayed != null)
            {
                var stateCalls = new List<ScenarioStateCallDescription>(combat.stateCallsDelayed);
                contextPersistent.ReplaceCombatScenarioStateCallsDelayed(stateCalls);
            }
            else
            {
                contextPersistent.ReplaceCombatScenarioStateCallsDelayed(new List<ScenarioStateCallDescription>());
            }

            if (combat.stateRewardsDelayed != null)
            {
                var stateRewards = new Dictionary<string, int>(combat.stateRewardsDelayed);
                contextPersistent.ReplaceCombatScenarioStateRewardsDelayed(stateRewards);
            }
            else
            {
                contextPersistent.ReplaceCombatScenarioStateRewardsDelayed(new Dictionary<string, int>());
            }

            // Null saved sets become empty sets, and any duplicate keys in the saved data collapse
            // into one entry.
            var memoriesDisplayed = combat.memoriesDisplayed != null ? new HashSet<string>(combat.memoriesDisplayed) : new HashSet<string>();
            contextCombat.ReplaceScenarioMemoryDisplayed(memoriesDisplayed);

            var unitTagsDisplayed = combat.unitTagsDisplayed != null ? new HashSet<string>(combat.unitTagsDisplayed) : new HashSet<string>();
            contextCombat.ReplaceScenarioUnitTagsDisplayed(unitTagsDisplayed);

            // Scenario visuals and UI are refreshed only after the state collections above are in
            // place, because the scenario is looked up from the restored context.
            ScenarioUtility.SetupScenarioVisuals(ScenarioUtility.GetCurrentScenario(true));
            DataHelperLoading.ResetTimeInCombatExecution();
            CIViewOverworldLog.ins.ClearAndExit();
            CIViewCombatScenarioStatus.ins.Refresh();

            // The "last" snapshots are reset to empty rather than seeded from the loaded values.
            contextCombat.ReplaceScenarioStateValuesLast(new SortedDictionary<string, bool>());
            contextCombat.ReplaceScenarioStateScopeLast(new Dictionary<string, ScenarioStateScopeMetadata>());

            // Load audio queue states
            if (combat.queueAudioEvents != null)
            {
                // Each audio queue is replaced only when it was saved. A null queue leaves any
                // existing component untouched instead of clearing it.
                var audioQueue = new List<DataBlockScenarioAudioEvent>(combat.queueAudioEvents);
                contextCombat.ReplaceScenarioPlaybackQueueAudioEvent(audioQueue);
            }
            if (combat.queueAudioStates != null)
            {
                var audioQueue = new List<DataBlockScenarioAudioState>(combat.queueAudioStates);
                contextCombat.ReplaceScenarioPlaybackQueueAudioState(audioQueue);
            }
            if (combat.queueAudioSyncs != null)
            {
                var audioQueue = new List<DataBlockScenarioAudioSync>(combat.queueAudioSyncs);
                contextCombat.ReplaceScenarioPlaybackQueueAudioSync(audioQueue);
            }

            // Turn on scenario step and turn processing
            TurnSystem.instance.Activate();
            // Turn and step activation come back on after scenario state is restored, but before
            // units and actions are created below.
            CombatScenarioStepActivationSystem.instance.Activate();

            // Holds the combat id of the most recent unit that carried composite root data. Each
            // such unit overwrites it, so only the last one in iteration order gets finalized
            // after actions load.
            int compositeRootIdentificationIndex = IDUtility.invalidID;
            // Units are keyed by persistent name. Only units with a combatStatus block get a
            // combat side; the others are passed over without a log.
            foreach (KeyValuePair<string, DataContainerSavedUnit> kvp in data.units)
            {
                string persistentName = kvp.Key;
                DataContainerSavedUnit unit = kvp.Value;
                if (unit == null)
                {
                    Debug.LogWarning($"Unit data loaded from file {persistentName} is null, skipping it");
                    continue;
                }

                if (unit.combatStatus != null)
                {
                    // The persistent unit must already exist in the persistent context. If it is
                    // missing, the rest of this unit's combat data is dropped.
                    PersistentEntity persistentEntity = IDUtility.GetPersistentEntity(persistentName);
                    if (persistentEntity == null)
                    {
                        Debug.LogWarning($"Failed to find persistent unit with name { persistentName } to continue loading its combat side");
                        continue;
                    }

                    var status = unit.combatStatus;

                    // These two persistent flags are set before the combat entity is created, so
                    // they stay set even if creation fails below.
                    persistentEntity.isDisposableOutsideCombat = status.disposable;
                    persistentEntity.isCombatParticipant = true;
                    Vector3 position = status.position;
                    // Rotation is saved as Euler angles and turned back into a quaternion here.
                    Quaternion rotation = Quaternion.Euler(status.rotation);
                    // Controllability and visibility flags come straight from the save. A null
                    // result skips every remaining component for this unit.
                    CombatEntity combatEntity = UnitUtilities.CreateCombatUnit(persistentEntity, position, rotation, status.playerControllable, status.aiControllable, status.visible);
                    if (combatEntity == null)
                    {
                        Debug.LogWarning($"Failed to create combat unit from persistent unit {IDUtility.ToLog(persistentEntity)}");
                        continue;
                    }

                    // Missing AI behavior or targeting keys only log warnings, and the entity
                    // keeps whatever keys creation gave it.
                    if (!string.IsNullOrEmpty(unit.combatStatus.aiBehavior))
                    {
                        combatEntity.ReplaceAIBehaviorKey(unit.combatStatus.aiBehavior);
                    }
                    else
                    {
                        Debug.LogWarning($"No AI behavior key saved for unit {IDUtility.ToLog(persistentEntity)}");
                    }

                    if (!string.IsNullOrEmpty(unit.combatStatus.aiTargeting))
                    {
                        combatEntity.ReplaceAITargetingProfileKey(unit.combatStatus.aiTargeting);
                    }
                    else
                    {
                        Debug.LogWarning($"No AI targeting profile key saved for unit {IDUtility.ToLog(persistentEntity)}");
                    }

                    if (status.animation != null)
                    {
                        // The saved state hash and time are stored through Add rather than
                        // Replace, with 0 passed between them.
                        combatEntity.AddSavedAnimationState(status.animation.stateHash, 0, status.animation.time);
                    }

                    if (status.statusBuildups != null)
                    {
                        var statusBuildups = new Dictionary<string, UnitStatusBuildup>();
                        // Each buildup is saved as a Vector3, and its x, y and z are passed to
                        // UnitStatusBuildup in that order. Keys with no matching status definition
                        // are dropped without a log.
                        foreach (KeyValuePair<string, Vector3> item in status.statusBuildups)
                        {
                            var key = item.Key;
                            var value = item.Value;
                            DataContainerUnitStatus statusData = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key, true);
                            if (statusData != null)
                            {
                                var buildup = new UnitStatusBuildup(statusData, value.x, value.y, value.z, Time.unscaledTimeAsDouble);
                                statusBuildups.Add(key, buildup);
                            }
                        }
                        combatEntity.ReplaceUnitStatusBuildups(statusBuildups);
                    }
                    // A null or empty status list leaves the component from creation untouched
                    // instead of replacing it with an empty list.
                    if (status.statusStates != null && status.statusStates.Count > 0)
                    {
                        var statusStates = new List<UnitStatusState>();
                        foreach (DataBlockSavedUnitStatusState item in status.statusStates)
                        {
                            DataContainerUnitStatus statusData = DataMultiLinker<DataContainerUnitStatus>.GetEntry(item.key, true);
                            if (statusData != null)
                            {
                                // Each restored status gets a fresh id from GetNextStatusID and a
                                // current unscaled start time, and no effect instance yet. Only
                                // the durations and simulation timestamps come from the save.
                                statusStates.Add(new UnitStatusState()
                                {
                                    id = UnitStatusUtility.GetNextStatusID(),
                                    keyHash = statusData.keyHash,
                                    key = statusData.key,
                                    definition = statusData,
                                    durationFull = item.durationFull,
                                    durationUpdate = item.durationUpdate,
                                    timeOnStart = item.timeOnStart,
                                    timeOnUpdate = item.timeOnUpdate,
                                    fxInstance = null,
                                    timeOnStartUnscaled = Time.unscaledTimeAsDouble
                                });
                            }
                        }
                        combatEntity.ReplaceUnitStatusStates(statusStates);
                    }
                    // Scenario tags are replaced only when at least one tag was saved.
                    if (status.scenarioTags != null && status.scenarioTags.Count > 0)
                    {
                        var scenarioTags = new HashSet<string>(status.scenarioTags);
                        combatEntity.ReplaceUnitScenarioTags(scenarioTags);
                    }
                    // Deployment sets both the combat arrival time and the persistent deployed
                    // flag.
                    if (status.deployed)
                    {
                        combatEntity.AddArrivalTime(status.arrivalTime);
                        persistentEntity.isUnitDeployed = true;
                    }

                    // Overrides are saved as nullable wrappers holding a float in f. A null
                    // wrapper means no override is applied.
                    if (status.movementSpeedOverride != null)
                    {
                        persistentEntity.ReplaceMovementSpeedOverride(status.movementSpeedOverride.f);
                    }
                    if (status.rotationSpeedPrimaryOverride != null)
                    {
                        combatEntity.ReplaceRotationSpeedPrimaryOverride(status.rotationSpeedPrimaryOverride.f);
                    }

                    // A step parent wins over a state parent: a unit with both registers only
                    // under its step. The lookup maps step to group index to combat ids. Example:
                    // step "s1" with units 12 and 15 in group 0 gives {"s1": {0: [12, 15]}}. The
                    // Contains check prevents duplicate ids.
                    if (!string.IsNullOrEmpty(status.parentStep))
                    {
                        if (!scenarioStepUnitLookup.ContainsKey(status.parentStep))
                        {
                            scenarioStepUnitLookup.Add(status.parentStep, new Dictionary<int, List<int>>());
                        }
                        var slotToUnitMap = scenarioStepUnitLookup[status.parentStep];
                        if (!slotToUnitMap.ContainsKey(status.unitGroupIndex))
                        {
                            slotToUnitMap.Add(status.unitGroupIndex, new List<int>());
                        }
                        var unitList = slotToUnitMap[status.unitGroupIndex];
                        if (!unitList.Contains(combatEntity.id.id))
                        {
                            unitList.Add(combatEntity.id.id);
                            Debug.Log($"Registering combat unit {IDUtility.ToLog(combatEntity)} under step {status.parentStep} slot {status.unitGroupIndex}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(status.parentState))
                    {
                        // State parents get one more level than steps: state key, then activation
                        // index, then the slotData map from group index to combat ids. A new
                        // activation entry always starts with an empty slotData dictionary.
                        if (!scenarioStateUnitLookup.ContainsKey(status.parentState))
                        {
                            scenarioStateUnitLookup.Add(status.parentState, new Dictionary<int, UnitGroupsPerStateActivation>());
                        }
                        var activationToGroupMap = scenarioStateUnitLookup[status.parentState];
                        if (!activationToGroupMap.ContainsKey(status.parentStateActivationIndex))
                        {
                            activationToGroupMap.Add(status.parentStateActivationIndex, new UnitGroupsPerStateActivation() { slotData = new Dictionary<int, List<int>>() });
                        }
                        var slotToUnitMap = activationToGroupMap[status.parentStateActivationIndex].slotData;
                        if (!slotToUnitMap.ContainsKey(status.unitGroupIndex))
                        {
                            slotToUnitMap.Add(status.unitGroupIndex, new List<int>());
                        }
                        var unitList = slotToUnitMap[status.unitGroupIndex];
                        if (!unitList.Contains(combatEntity.id.id))
                        {
                            unitList.Add(combatEntity.id.id);
                            Debug.Log($"Registering combat unit {IDUtility.ToLog(combatEntity)} under state {status.parentState} activation {status.parentStateActivationIndex} slot {status.unitGroupIndex}");
                        }
                    }

                    // Without saved charges, both amount and max fall back to the simulation
                    // setting repairCombatBarrierLimit, with a cost multiplier of 0.
                    if (status.repairCharges != null)
                    {
                        var block = status.repairCharges;
                        persistentEntity.ReplaceUnitBarrierRepairCharges(block.amount, block.max, block.costMultiplier);
                    }
                    else
                    {
                        float repairChargesDefault = DataLinker<DataContainerSettingsSimulation>.data.repairCombatBarrierLimit;
                        persistentEntity.ReplaceUnitBarrierRepairCharges(repairChargesDefault, repairChargesDefault, 0.0f);
                    }

                    // Landing is saved as final position and facing direction, and the facing
                    // becomes a rotation through LookRotation. The optional custom block stores
                    // its start rotation as Euler angles converted from the saved start direction.
                    if (status.landingDataMain != null)
                    {
                        var dataMain = status.landingDataMain;
                        Vector3 pos = dataMain.positionFinal;
                        Quaternion rot = Quaternion.LookRotation(dataMain.directionFinal);

                        DataBlockScenarioUnitCustomLandingData dataCustom = null;

                        if (status.landingDataCustom != null)
                        {
                            var dataCustomSaved = status.landingDataCustom;

                            dataCustom = new DataBlockScenarioUnitCustomLandingData();
                            dataCustom.duration = dataCustomSaved.duration;
                            dataCustom.positionStart = dataCustomSaved.positionStart;
                            dataCustom.rotationStart = Quaternion.LookRotation(dataCustomSaved.directionStart).eulerAngles;
                            dataCustom.easing = dataCustomSaved.easing;
                            dataCustom.convertToAction = dataCustomSaved.convertToAction;
                        }

                        ScenarioUtility.AssignLandingData(combatEntity, pos, rot, dataCustom);
                    }

                    // A zero vector counts as "no saved destination". The callback captures this
                    // iteration's combatEntity and status, which are declared inside the loop
                    // body, so each delayed callback affects only its own unit. After three
                    // frames, if the agent has a destination, that destination is written back
                    // into the status object, and a full AI replanning is requested. If no agent
                    // is found, nothing happens.
                    if (status.aiDestination != Vector3.zero)
                    {
                        // Delay by a few frames so that the linked AI agent is available
                        Co.DelayFrames(3, () =>
                        {
                            var linkedAIAgent = IDUtility.GetLinkedAIAgent(combatEntity);
                            if (linkedAIAgent != null)
                            {
                                if (linkedAIAgent.hasAgentBehaviorDestination)
                                {
                                    status.aiDestination = linkedAIAgent.agentBehaviorDestination.v;
                                }

                                Debug.LogWarning($"Loaded unit {IDUtility.ToLog(combatEntity)} destination: {status.aiDestination}");
                                contexts.aI.isFullReplanningRequest = true;
                            }
                        });
                    }

                    if (status.unitUncrewed)
                    {
                        combatEntity.isUnitUncrewed = true;
                    }

                    // The composite link stores the instance, blueprint and unit keys exactly as
                    // saved.
                    if (status.unitCompositeLink != null)
                    {
                        var block = status.unitCompositeLink;
                        combatEntity.ReplaceUnitCompositeLink(block.compositeInstanceKey, block.blueprintKey, block.unitKey);
                    }

                    // The damage sender is resolved from its persistent name. It is accepted only
                    // if its combat entity is found, carries the unit tag, and is not this same
                    // entity.
                    if (!string.IsNullOrEmpty(status.unitCompositeDamageSender))
                    {
                        CombatEntity damageSenderCombatUnit = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(status.unitCompositeDamageSender));
                        if (damageSenderCombatUnit != null && damageSenderCombatUnit.isUnitTag && damageSenderCombatUnit != combatEntity)
                        {
                            combatEntity.ReplaceUnitCompositeDamageSender(damageSenderCombatUnit.id.id);
                        }
                    }

                    // Death events assigned to the composite are replaced only when at least one
                    // key was saved.
                    if (status.unitCompositeEventsAssignedDeath != null && status.unitCompositeEventsAssignedDeath.Count > 0)
                    {
                        var eventKeys = new HashSet<string>(status.unitCompositeEventsAssignedDeath);
                        combatEntity.ReplaceUnitCompositeEventsAssignedDeath(eventKeys);
                    }

                    if (status.unitCompositeParent)
                    {
                        combatEntity.isUnitCompositeParent = true;
                    }

                    // Director node states are copied field by field, and each activation array is
                    // copied element by element, so the component shares no arrays with the save
                    // data. A null saved collection becomes an empty one.
                    if (status.unitCompositeRoot != null)
                    {
                        var block = status.unitCompositeRoot;
                        
                        var directorNodeStates = new List<UnitDirectorNodeState>();
                        var conditionalLinkActivations = new Dictionary<string, int[]>();
                        if (block.directorNodeStates != null)
                        {
                            foreach (UnitDirectorNodeState item in block.directorNodeStates)
                            {
                                directorNodeStates.Add(new UnitDirectorNodeState()
                                {
                                    started = item.started,
                                    evaluated = item.evaluated,
                                    startTurn = item.startTurn
                                });
                            }
                        }
                        if (block.conditionalLinkActivations != null)
                        {
                            foreach (KeyValuePair<string, int[]> item in block.conditionalLinkActivations)
                            {
                                var count = item.Value.Length;
                                int[] activationCounts = new int[count];
                                for (int i = 0; i < count; i++)
                                {
                                    activationCounts[i] = item.Value[i];
                                }
                                conditionalLinkActivations.Add(item.Key, activationCounts);
                            }
                        }
                        // Recorded before the component is replaced, so the last root unit in
                        // iteration order is the one finalized after actions load.
                        compositeRootIdentificationIndex = combatEntity.id.id;
                        combatEntity.ReplaceUnitCompositeRoot(block.identificationIndex, block.directorNavigationOptionIndex, block.directorNavigationPointIndex, directorNodeStates, conditionalLinkActivations);
                    }

                    // Set saved animation overrides
                    if (status.unitAnimationOverrides != null)
                    {
                        var block = status.unitAnimationOverrides;
                        combatEntity.ReplaceUnitAnimationOverrides(block.primaryRotationSpeed, block.secondaryRotationSpeed, block.secondaryYawLimit, block.secondaryPitchLimit);
                    }

                    // The child's parent is found by persistent name. If its combat entity cannot
                    // be found, the child link is skipped without a warning.
                    if (status.unitCompositeChild != null)
                    {
                        var block = status.unitCompositeChild;
                        PersistentEntity persistentUnit = IDUtility.GetPersistentEntity(block.unitPersistentName);
                        CombatEntity combatUnit = IDUtility.GetLinkedCombatEntity(persistentUnit);
                        if (combatUnit != null)
                        {
                            combatEntity.ReplaceUnitCompositeChild(combatUnit.id.id, block.position, block.rotation);
                        }
                    }
                    if (status.unitCompositeChildAnimation != null)
                    {
                        var block = status.unitCompositeChildAnimation;
                        combatEntity.ReplaceUnitCompositeChildAnimation(block.startTime, block.duration, block.positionTarget, block.rotationTarget);
                    }

                    // Overlay eligibility and derived stats are refreshed last, after every saved
                    // component on this unit is set.
                    CIHelperOverlays.OnUnitEligibilityChange(persistentEntity);
                    // Refresh derived stats
                    DataHelperStats.RefreshStatBasedCombatComponents(persistentEntity, combatEntity);
                }
            }

            // Actions load only after every unit, so owners and targets can be resolved to combat
            // entities that now exist.
            if (combat.combatActions != null)
            {
                foreach (KeyValuePair<string, DataContainerSavedAction> item in combat.combatActions)
                {
                    DataContainerSavedAction action = item.Value;
                    if (action == null)
                    {
                        Debug.LogWarning($"Action data loaded from file {item.Key} is null, skipping it");
                        continue;
                    }
                    if (string.IsNullOrEmpty(action.ownerName))
                    {
                        Debug.LogWarning($"Owner name in action loaded from file {item.Key} is null or empty, skipping it");
                        continue;
                    }

                    // The owner must exist by name, carry a combat context link, and resolve to a
                    // combat entity. Failing any of these skips the action with a warning.
                    PersistentEntity ownerPersistent = ContextsExtensions.GetEntityWithNameInternal(contextPersistent, action.ownerName);
                    if (ownerPersistent == null)
                    {
                        Debug.LogWarning($"Owner of an action loaded from file {item.Key} could not be found using name {action.ownerName}");
                        continue;
                    }
                    if (!ownerPersistent.hasContextLinkCombat)
                    {
                        Debug.LogWarning($"Owner of an action loaded from file {item.Key} is not participating in combat, skipping it");
                        continue;
                    }

                    CombatEntity ownerCombat = IDUtility.GetLinkedCombatEntity(ownerPersistent);
                    if (ownerCombat == null)
                    {
                        Debug.LogWarning($"Failed to find owner named {action.ownerName} for action {item.Key}, skipping it");
                        continue;
                    }

                    // The saved blueprint and start time drive instantiation. When the blueprint
                    // is not in the database, the rest of the action's data is not applied.
                    ActionEntity actionEntity = DataHelperAction.InstantiateAction(ownerCombat, action.blueprint, action.startTime, out bool actionInDatabase, true);
                    if (!actionInDatabase)
                    {
                        Debug.LogWarning($"Failed to find blueprint {action.blueprint} in the database for action {item.Key}, skipping it");
                        continue;
                    }

                    // Saved duration overwrites what instantiation set. Point and direction are
                    // applied only when their used flags are set, because the vectors themselves
                    // have no null state.
                    actionEntity.ReplaceDuration(action.duration);
                    if (action.targetedPointUsed)
                    {
                        actionEntity.ReplaceTargetedPoint(action.targetedPoint);
                    }
                    if (action.targetedDirectionUsed)
                    {
                        actionEntity.ReplaceTargetedDirection(action.targetedDirection);
                    }

                    // Targeting resolves in a chain: entity by name, then the part in the named
                    // socket, then the hardpoint. Each level is applied only if the one before it
                    // was found, and a miss at any level logs a warning.
                    if (!string.IsNullOrEmpty(action.targetedEntityName))
                    {
                        PersistentEntity targetPersistent = ContextsExtensions.GetEntityWithNameInternal(contextPersistent, action.targetedEntityName);
                        CombatEntity targetCombat = IDUtility.GetLinkedCombatEntity(targetPersistent);
                        if (targetCombat != null)
                        {
                            actionEntity.ReplaceTargetedEntity(targetCombat.id.id);

                            if (!string.IsNullOrEmpty(action.targetedSocketName))
                            {
                                string targetedSocketKey = action.targetedSocketName;
                                EquipmentEntity targetPart = EquipmentUtility.GetPartInUnit(targetPersistent, targetedSocketKey);
                                if (targetPart != null)
                                {
                                    actionEntity.ReplaceTargetedPart(targetPart.id.id);

                                    if (!string.IsNullOrEmpty(action.targetedHardpointName))
                                    {
                                        string targetHardpointKey = action.targetedHardpointName;
                                        // A hardpoint is accepted only if the part's blueprint
                                        // lists it.
                                        if (targetPart.partBlueprint.hardpoints.Contains(targetHardpointKey))
                                        {
                                            actionEntity.ReplaceTargetedSystem(targetHardpointKey);
                                        }
                                        else
                                        {
                                            Debug.LogWarning($"Failed to find hardpoint {targetHardpointKey} in part {IDUtility.ToLog(targetPart)} for action {item.Key}");
                                        }
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning($"Failed to find targeted part in socket {targetedSocketKey} for action {item.Key}");
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning($"Failed to find targeted entity named {action.targetedEntityName} for action {item.Key}");
                        }
                    }

                    if (action.movementPath != null)
                    {
                        actionEntity.ReplaceMovementPath(action.movementPath.points, action.movementPath.links);
                        // The changed flag is raised together with the restored path so that
                        // consumers of path changes treat it as new.
                        actionEntity.isMovementPathChanged = true;
                    }

                    if (action.directionInterpolant != null)
                    {
                        actionEntity.ReplaceMovementMeleeDirectionInterpolant(action.directionInterpolant.f);
                    }
                    if (action.offsetInterpolant != null)
                    {
                        actionEntity.ReplaceMovementMeleeOffsetInterpolant(action.offsetInterpolant.f);
                    }
                    // Melee state is rebuilt instead of read from the save. prerequisitesMet is
                    // true only when the action's equipment socket is "equipment_right". The
                    // animation variant defaults to 0 and is read from the
                    // "melee_animation_variant" int of the part's primary activation subsystem
                    // when that exists. Contacts start as an empty set.
                    if (action.melee != null)
                    {
                        var blockMelee = action.melee;
                        DataShortcuts.DataContainerUnitAnimationShortcuts animShortcuts = DataShortcuts.anim;

                        var actionData = actionEntity.dataLinkAction.data;
                        bool hasPrimaryComponentEquipment = actionData.dataEquipment != null;
                        bool prerequisitesMet = hasPrimaryComponentEquipment && actionData.dataEquipment.partSocket == "equipment_right";
                        var primaryPart = hasPrimaryComponentEquipment ? EquipmentUtility.GetPartInUnit(ownerPersistent, actionData.dataEquipment.partSocket) : null;
                        var subsystemEntity = primaryPart != null && primaryPart.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(primaryPart.primaryActivationSubsystem.equipmentID) : null;
                        int animVariant = 0;
                        if (primaryPart != null && subsystemEntity != null)
                        {
                            subsystemEntity.dataLinkSubsystem.data.TryGetInt("melee_animation_variant", out animVariant, 0);
                        }
                        actionEntity.ReplaceMovementMeleeAttacker(blockMelee.isOffsetRight, prerequisitesMet, animVariant, blockMelee.shockwaveKey, blockMelee.partUsed);
                        actionEntity.ReplaceMovementMeleeContacts(new HashSet<int>());
                    }
                    if (action.dash != null)
                    {
                        var blockDash = action.dash;
                        // Dash restores only its two saved durations.
                        actionEntity.ReplaceMovementDash(blockDash.durationDashOut, blockDash.durationDashAlign);
                    }
                }
            }

            // Finalize setup of the last loaded composite root unit
            if (compositeRootIdentificationIndex != IDUtility.invalidID)
            {
                // Finalization runs only if the recorded root still exists and has both composite
                // root and composite link components.
                var unitWithCompositeRootData = IDUtility.GetCombatEntity(compositeRootIdentificationIndex);
                if (unitWithCompositeRootData != null && unitWithCompositeRootData.hasUnitCompositeRoot && unitWithCompositeRootData.hasUnitCompositeLink)
                {
                    UnitUtilities.FinalizeCompositeSetup(unitWithCompositeRootData, false);
                }
            }

            // If forced loading fails, a confirmation dialog opens and the method returns. The
            // state, units and actions loaded above stay in place, but the deferred setup below is
            // skipped.
            if (!CombatLoadingSystem.TryForceExecute())
            {
                CIViewDialogConfirmation.ins.Open(Txt.Get("ui_overworld", "dialog_enter_combat_fail_header"), Txt.Get("ui_overworld", "dialog_enter_combat_fail_desc"));
                return;
            }

            // Call deferred setup
            CombatIntroStartupSystem.SkipNextExecution();
            // Marks the scenario as activated and applies saved area damage before the UI is
            // switched into planning and unit selection.
            contextCombat.isScenarioActivated = true;
            CombatSceneHelper.ins.areaManager.ApplyDamageFromList(combat.areaIntegrity);
            CombatUIUtility.SwitchToPlanningMode();
            CIViewCombatTimeline.ins.OnModeChange(CombatUIModes.Unit_Selection);
            CIViewCombatMode.ins.RedrawUnitTabs();
            // Execution availability is rechecked after the mode switch so that it reflects the
            // restored units and actions.
            ScenarioUtility.RecheckExecutionAvailability(true);
            // Animations are updated once now, and again two seconds later through
            // DelayedCombatLoad.
            MechAnimationSystem.UpdateAnimationsForAll(1f);
            Co.Delay(2f, DelayedCombatLoad);
        }
        /// <summary>
        /// Runs two seconds after a successful load: it logs the end of loading and repeats the
        /// full animation update.
        /// </summary>
        static void DelayedCombatLoad()
        {
            Debug.Log($"Ended combat loading");
            MechAnimationSystem.UpdateAnimationsForAll(1f);
        }
    }
}
