/*
 * Tracks status effects on combat units: buildup that turns into a status at a threshold, status
 * instances with stacking limits, and the effects, stat refreshes, FX, audio and popups that run
 * when instances start or end. Buildup flows through OffsetBuildup into AddStatus, which calls
 * OnStatusAdded. Removal flows through RemoveAllStatus or RemoveStatus into OnStatusRemoved. Both
 * hooks run effect blocks through ApplyEffectBlock, which reaches other units through blackboard
 * keys. Static scratch collections and one StringBuilder are shared by all calls. The
 * grouped-state list and description buffer are overwritten by the next call, so callers must use
 * results before calling again.
 */
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.AI;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Functions;
using Unity.Mathematics;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class UnitStatusUtility
    {

        #region Status state count
        /// <summary>
        /// Next status instance ID to hand out, shared by every unit in the process; it only moves
        /// forward except when it wraps.
        /// </summary>
        private static int statusIDLast = 0;
        
        /// <summary>
        /// Returns the current counter and then advances it, so the first call yields 0, the second
        /// 1, and so on.
        /// </summary>
        public static int GetNextStatusID()
        {
            int valCurrent = statusIDLast;
            statusIDLast += 1;
            // The counter rises by one per call, so it resets to 0 as soon as it reaches
            // int.MaxValue; IDs therefore stay in 0..int.MaxValue-1 and never go negative.
            if (statusIDLast >= int.MaxValue)
            {
                statusIDLast = 0;
            }

            return valCurrent;
        }
        
        #endregion

        #region Buildup

        /// <summary>
        /// The tutorial key and its completion memory key are passed together to TryStartTutorial
        /// when the first non-hidden status is added.
        /// </summary>
        private static string tutorialKeyIntro = "combat_status_intro";
        private static string tutorialMemoryIntro = "tutorial_complete_combat_status_intro";

        // NOTE: Make sure to use IDUtility.IsAvailableForTargeting() to decide if the unit should get a buildup to begin with.
        public static void OffsetBuildup(CombatEntity unitCombat, string key, float amount, UnitStatusSource source)
        {
            // Buildup is a per-key float on the unit. Negative amounts shrink existing buildup.
            // Positive amounts either extend existing statuses when the stack limit is reached, or
            // accumulate until the threshold, then call AddStatus. Null or non-unit entities are
            // ignored.
            if (unitCombat == null || !unitCombat.isUnitTag)
                return;

            // A zero or near-zero offset is a no-op, so callers can pass raw computed amounts
            // without filtering them.
            if (UtilityMath.RoughlyEqual(amount, 0f))
                return;
            
            if (string.IsNullOrEmpty(key))
                return;
            
            // Unknown keys stop here; the warning appears only when status logging is enabled in
            // the simulation settings.
            DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key);
            if (definition == null)
            {
                if (DataShortcuts.sim.logCombatUnitStatus)
                    Debug.LogWarning($"UST | Failed to offset status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: no definition found");
                return;
            }

            bool logDebug = DataShortcuts.sim.logCombatUnitStatus;
            // Units with a composite link read the composite multipliers below and obey the
            // stackable composite flag.
            bool isComposite = unitCombat.hasUnitCompositeLink;
                
            // Should be impossible to get buildup here, but do a final check just in case
            if (isComposite && ScenarioUtility.IsUnitTagged(unitCombat, "flag_untargetable"))
                return;
            
            // The threshold defaults to 1 when the definition has no threshold block. Example: f =
            // 2 and compMultiplier = 0.5 on a composite unit give a threshold of 1.
            float buildupThresholdCachedRatio = 1f;
            if (definition.buildupThreshold != null)
            {
                buildupThresholdCachedRatio = definition.buildupThreshold.f;
                if (isComposite)
                    buildupThresholdCachedRatio *= definition.buildupThreshold.compMultiplier;
            }
            
            // The decay ratio is derived the same way as the threshold. Both are stored in each
            // UnitStatusBuildup written below, so a stored entry carries the ratios from its most
            // recent offset.
            float buildupDecayRateCachedRatio = 1f;
            if (definition.buildupDecayRate != null)
            {
                buildupDecayRateCachedRatio = definition.buildupDecayRate.f;
                if (isComposite)
                    buildupDecayRateCachedRatio *= definition.buildupDecayRate.compMultiplier;
            }

            // Negative offsets only act on an existing entry for this key; with no entry there is
            // nothing to reduce, and negative buildup is never stored.
            if (amount < 0f)
            {
                if (unitCombat.hasUnitStatusBuildups && unitCombat.unitStatusBuildups.s.TryGetValue(key, out UnitStatusBuildup stateBuildupSource))
                {
                    Dictionary<string, UnitStatusBuildup> buildupsUpdated = unitCombat.unitStatusBuildups.s;
                    // Example: stored 0.3 plus -0.5 gives -0.2, so the entry is removed; stored
                    // 0.3 plus -0.1 gives 0.2, so the entry is rewritten with 0.2.
                    float stateBuildupTargetAmount = stateBuildupSource.amount + amount;

                    if (stateBuildupTargetAmount <= 0f)
                    {
                        // Clear progress towards zero
                        buildupsUpdated.Remove(key);
                        // The dictionary is mutated in place, then passed back through the
                        // entity's replace call for the buildup component.
                        unitCombat.ReplaceUnitStatusBuildups(buildupsUpdated);
                        
                        if (logDebug)
                            Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: {amount:0.##} | Amount dropped to 0, removing...");
                    }
                    else
                    {
                        // Add buildup after making sure it's non-zero
                        buildupsUpdated[key] = new UnitStatusBuildup(stateBuildupSource.definition, stateBuildupTargetAmount, buildupDecayRateCachedRatio, buildupThresholdCachedRatio, stateBuildupSource.timeOnStartUnscaled);
                        unitCombat.ReplaceUnitStatusBuildups(buildupsUpdated);
                        
                        if (logDebug)
                            Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: {amount:0.##} | Amount dropped to 0, removing...");
                    }
                }
            }
            else
            {
                // The stack limit defaults to 1. A composite unit is also held to 1 when the
                // definition's stackable block does not allow composites.
                int stackableLimit = 1;
                if (definition.stackable != null)
                {
                    stackableLimit = definition.stackable.limit;
                    if (isComposite && !definition.stackable.composite)
                        stackableLimit = 1;
                }
                
                // At or above the stack limit no buildup is stored. The only possible effect is
                // turning the offset into extra time on an existing instance; the method returns
                // afterwards either way.
                if (GetStatusCount(unitCombat, definition) >= stackableLimit)
                {
                    // Converting to time needs a positive full duration, because the added time is
                    // a fraction of that duration, and it needs an overflow block to supply the
                    // fraction.
                    bool canOffsetStatusBuildup = definition.durationFull != null && definition.durationFull.f > 0f && definition.buildupOverflow != null;
                    if (canOffsetStatusBuildup)
                    {
                        float buildupOverflowCachedRatio = definition.buildupOverflow.f;
                        if (isComposite)
                            buildupOverflowCachedRatio *= definition.buildupOverflow.compMultiplier;

                        // Change existing statuses based on overflow from buildup and skip buildup
                        if (buildupOverflowCachedRatio > 0f)
                        {
                            // Only the first instance in list order with a matching key hash is
                            // changed; the loop breaks after it whether or not logging is on.
                            bool hasChanges = false;
                            List<UnitStatusState> statesUpdated = unitCombat.unitStatusStates.s;
                            for (int i = 0, p = statesUpdated.Count; i < p; i++)
                            {
                                UnitStatusState state = statesUpdated[i];
                                if (state.keyHash == definition.keyHash)
                                {
                                    hasChanges = true;
                                    // Example: overflow f 0.5, amount 0.4, full duration 10 gives
                                    // Clamp01(0.2) * 10 = 2. Clamp01 caps one offset at one full
                                    // duration. The raw f is used here, so the composite
                                    // multiplier only decides whether this branch runs.
                                    float timeAdded = Mathf.Clamp01(definition.buildupOverflow.f * amount) * definition.durationFull.f;
                                    // Moves the instance's recorded start time later by the
                                    // computed amount.
                                    state.timeOnStart += timeAdded;
                                    
                                    if (!logDebug) 
                                        break;
                                    
                                    Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: +{amount:0.##} | Unit already at maximum count {stackableLimit}, but buildup can be converted to time offset: {timeAdded:0.##}");
                                    break;
                                }
                            }
                            if (hasChanges)
                                unitCombat.ReplaceUnitStatusStates(statesUpdated);
                        }
                    }
                    
                    // Reached with or without the overflow conversion, so a unit at its stack
                    // limit never gathers new buildup for this key.
                    return;
                }
                    
                // A missing entry counts as zero progress, so a first offset at or above the
                // threshold applies the status at once.
                float stateBuildupAmount = 0f;
                if (unitCombat.hasUnitStatusBuildups && unitCombat.unitStatusBuildups.s.TryGetValue(key, out UnitStatusBuildup stateBuildup))
                {
                    stateBuildupAmount = stateBuildup.amount;
                }

                // Example: threshold 1, stored 0.7, offset 0.4 gives 1.1, which reaches the
                // threshold, so the status is added. The extra 0.1 is discarded rather than
                // carried over.
                if (stateBuildupAmount + amount >= buildupThresholdCachedRatio)
                {
                    // Clear progress
                    if (unitCombat.hasUnitStatusBuildups)
                    {
                        Dictionary<string, UnitStatusBuildup> buildupsUpdated = unitCombat.unitStatusBuildups.s;
                        if (buildupsUpdated.ContainsKey(key))
                        {
                            // Progress is cleared before AddStatus runs, so this key has no entry
                            // while the status's start effects execute.
                            buildupsUpdated.Remove(key);
                            unitCombat.ReplaceUnitStatusBuildups(buildupsUpdated);
                        }
                    }
                    
                    // Add status
                    if (logDebug)
                        Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: +{amount:0.##} | Amount exceeds threshold {buildupThresholdCachedRatio}, immediately converted");
                    
                    // Goes through AddStatus's own checks. If the unit is untargetable or lacks a
                    // persistent link, the buildup is still cleared and no status is added.
                    AddStatus(unitCombat, key, source);
                }
                else
                {
                    // Accumulate progress
                    if (unitCombat.hasUnitStatusBuildups)
                    {
                        // Below the threshold with an existing buildup component, the offset is
                        // added to the dictionary the unit already owns.
                        Dictionary<string, UnitStatusBuildup> buildupsUpdated = unitCombat.unitStatusBuildups.s;
                        
                        if (buildupsUpdated.TryGetValue(key, out UnitStatusBuildup stateBuildup2))
                        {
                            // The unscaled start time from the first offset is preserved, so it
                            // records when buildup began rather than when it last changed.
                            UnitStatusBuildup buildupUpdated = new UnitStatusBuildup(definition, stateBuildup2.amount + amount, buildupDecayRateCachedRatio, buildupThresholdCachedRatio, stateBuildup2.timeOnStartUnscaled);
                            buildupsUpdated[key] = buildupUpdated;
                            unitCombat.ReplaceUnitStatusBuildups(buildupsUpdated);

                            if (logDebug)
                                Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: +{amount:0.##} ({buildupUpdated.amount:0.##})");
                        }
                        else
                        {
                            // A key seen for the first time starts its entry at the current
                            // unscaled real time.
                            UnitStatusBuildup buildupNew = new UnitStatusBuildup(definition, amount, buildupDecayRateCachedRatio, buildupThresholdCachedRatio, Time.unscaledTimeAsDouble);
                            buildupsUpdated.Add(key, buildupNew);
                            unitCombat.ReplaceUnitStatusBuildups(buildupsUpdated);
                            
                            if (logDebug)
                                Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: +{amount:0.##} (new)");
                        }
                    }
                    else
                    {
                        // Without a buildup component, a new dictionary holding only this entry is
                        // attached to the unit.
                        UnitStatusBuildup buildupNew = new UnitStatusBuildup(definition, amount, buildupDecayRateCachedRatio, buildupThresholdCachedRatio, Time.unscaledTimeAsDouble);
                        unitCombat.AddUnitStatusBuildups(new Dictionary<string, UnitStatusBuildup>{{key, buildupNew}});
                        
                        if (logDebug)
                            Debug.Log($"UST | Status buildup {key} on unit {IDUtility.ToLog(unitCombat)}: +{amount:0.##} (new)");
                    }
                }
            }
        }

        #endregion

        #region Processing
        
        /// <summary>
        /// Scratch list of matching indexes for RemoveStatus; it is cleared at the start of each
        /// call and reused to avoid allocations.
        /// </summary>
        private static List<int> indexesRemoved = new List<int>();
        /// <summary>
        /// Scratch set of distinct status keys gathered by RemoveAllStatus before any removal
        /// starts.
        /// </summary>
        private static HashSet<string> statusKeysToRemove = new HashSet<string>();
        
        public static void RemoveAllStatus(CombatEntity unitCombat)
        {
            // Removes every status instance and empties all buildup. The two steps are
            // independent, so a unit with only buildup is still cleared.
            if (unitCombat == null)
                return;

            if (unitCombat.hasUnitStatusStates)
            {
                List<UnitStatusState> statesCurrent = unitCombat.unitStatusStates.s; 
                if (statesCurrent != null && statesCurrent.Count > 0)
                {
                    statusKeysToRemove.Clear();

                    // Keys are collected before anything is removed because RemoveStatus edits the
                    // same list. Duplicate keys in the list collapse into one set entry.
                    for (int i = statesCurrent.Count - 1; i >= 0; i--)
                    {
                        UnitStatusState state = statesCurrent[i];
                        if (!statusKeysToRemove.Contains(state.key))
                        {
                            statusKeysToRemove.Add(state.key);
                        }
                    }

                    foreach (string key in statusKeysToRemove)
                    {
                        // A limit of -1 fails the removalLimit > 0 test in RemoveStatus, so every
                        // instance of the key is removed and each one gets its own OnStatusRemoved
                        // call.
                        RemoveStatus(unitCombat, key, -1);
                    }
                }
            }
            
            if (unitCombat.hasUnitStatusBuildups)
            {
                Dictionary<string, UnitStatusBuildup> buildupsCurrent = unitCombat.unitStatusBuildups.s;
                // The component stays on the entity with an empty dictionary instead of being
                // removed.
                buildupsCurrent.Clear();
                unitCombat.ReplaceUnitStatusBuildups(buildupsCurrent);
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether anything was removed.
        /// </summary>
        public static void RemoveStatus(CombatEntity unitCombat, string key, int removalLimit = 1)
        {
            RemoveStatus(unitCombat, key, out bool success, removalLimit);
        }

        /// <summary>
        /// Removes up to removalLimit instances of a key, running cancel-side end effects for each
        /// one. success is true only when at least one instance was removed.
        /// </summary>
        public static void RemoveStatus(CombatEntity unitCombat, string key, out bool success, int removalLimit = 1)
        {
            success = false;
            
            if (unitCombat == null || !unitCombat.isUnitTag || string.IsNullOrEmpty(key))
                return;
        
            // End effects run against the persistent entity, so a unit without that link cannot
            // lose statuses through this path.
            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            if (unitPersistent == null) return;
        
            bool logDebug = DataShortcuts.sim.logCombatUnitStatus;
            DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key);
            if (definition == null)
            {
                if (logDebug)
                    Debug.LogWarning($"UST | Failed to remove status {key} from unit {IDUtility.ToLog(unitPersistent)}: no definition found");
                return;
            }
            
            // Detailed logs need both the global switch and the definition's own debug flag.
            if (!definition.debug)
                logDebug = false;

            List<UnitStatusState> states = unitCombat.unitStatusStates.s;
            indexesRemoved.Clear();
            
            // Indexes are collected in ascending order. New instances are appended, so a limit of
            // 1 picks the oldest. Example: keys [A,B,A,A], removing A with limit 2, collects
            // [0,2].
            for (int i = 0, p = states.Count; i < p; i++)
            {
                if (states[i].keyHash == definition.keyHash)
                {
                    indexesRemoved.Add(i);
                    // A limit of zero or below never triggers the break, so all matches are
                    // collected.
                    if (removalLimit > 0 && indexesRemoved.Count >= removalLimit) 
                        break;
                }
            }

            if (indexesRemoved.Count <= 0)
                return;
                    
            // Removing from the highest index first keeps lower indexes valid: for [0,2], index 2
            // goes first, then 0.
            for (int i = indexesRemoved.Count - 1; i >= 0; i--)
            {
                int index = indexesRemoved[i];
                
                UnitStatusState state = states[index];
                states.RemoveAt(index);
                // Passing false treats this as a cancellation, so only effect blocks marked
                // triggerOnCancel run.
                OnStatusRemoved(unitPersistent, definition, state, false);

                if (logDebug)
                    Debug.Log($"UST | Unit {IDUtility.ToLog(unitPersistent)} lost status: {key} | Time on start: {state.timeOnStart:0.##}");
            }
                    
            // One exit popup is shown per call no matter how many instances were removed; hidden
            // statuses show none.
            if (!definition.hidden)
                CIViewCombatPopups.AddPopup("status_exit", true, unitCombat, default(Vector3), false);

            success = true;
        }
        
        #endregion

        #region Add & Remove

        /// <summary>
        /// Adds one instance of a status. When the stack limit is reached, the oldest matching
        /// instance is replaced. Overrides above zero take precedence over the definition's
        /// durations; any other value means no override.
        /// </summary>
        public static void AddStatus(CombatEntity unitCombat, string key, UnitStatusSource source, float durationFullOverride = -1f, float durationUpdateOverride = -1f)
        {
            if (unitCombat == null || !unitCombat.isUnitTag || string.IsNullOrEmpty(key))
                return;
            
            // A persistent link is required because the start and end hooks run effects and stat
            // refreshes on the persistent entity.
            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            if (unitPersistent == null) 
                return;
        
            bool logDebug = DataShortcuts.sim.logCombatUnitStatus;
            DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key);
            if (definition == null)
            {
                if (logDebug)
                {
                    Debug.LogWarning($"UST | Failed to add status {key} to unit {IDUtility.ToLog(unitPersistent)}: no definition found");
                }
                return;
            }

            // should be impossible to get status applied here
            if (ScenarioUtility.IsUnitTagged(unitCombat, "flag_untargetable"))
                return;
            
            // Detailed logs need both the global switch and the definition's own debug flag.
            if (!definition.debug)
                logDebug = false;
            
            // Add tutorial
            CombatContext combat = Contexts.sharedInstance.combat;
            // The first visible status can start the intro tutorial. When it starts, the unit is
            // selected, the camera moves to it, and during simulation the time scale target is set
            // to zero.
            if (!definition.hidden && CIViewTutorial.ins.TryStartTutorial(tutorialKeyIntro, tutorialMemoryIntro))
            {
                combat.ReplaceUnitSelected(unitCombat.id.id);
                GameCameraSystem.MoveToUnit(unitCombat);
                if (combat.Simulating)
                    CIViewCombatTimeControl.ins.SetTimeScaleTarget(0f);
            }

            // Instances added with no simulation time component record 0 as their start and update
            // times.
            float timeSimulation = combat.hasSimulationTime ? combat.simulationTime.f : 0f;
            bool isComposite = unitCombat.hasUnitCompositeLink;
            int stackableCount = 1; // New statuses always add at least 1
            if (definition.stackable != null)
            {
                stackableCount = definition.stackable.limit;
                if (isComposite && !definition.stackable.composite)
                    stackableCount = 1;
            }
                
            List<UnitStatusState> statesCurrent = unitCombat.unitStatusStates.s;
            int stackableCountLocal = 0;
            int stackableEarliestIndex = -1;
            bool replacementRequired = false;
            AssetLinker fxReplacement = null;
            // Counts matching instances in list order until the count reaches the limit. Example:
            // limit 3 with matches at indexes 1, 4 and 6: the count hits 3 at index 6, the
            // earliest index stays 1, and the FX comes from index 6.
            for (int i = 0, c = statesCurrent.Count; i < c; i++)
            {
                UnitStatusState state = statesCurrent[i];
                if (state.keyHash == definition.keyHash)
                {
                    if (stackableEarliestIndex == -1)
                    {
                        stackableEarliestIndex = i;
                    }

                    stackableCountLocal++;
                    if (stackableCountLocal >= stackableCount)
                    {
                        replacementRequired = true;
                        fxReplacement = state.fxInstance;
                        break;
                    }
                }
            }

            // Durations fall back in order: positive override, then positive definition value,
            // then -1. The log reports -1 as untimed. Example: override -1 and definition 5 give
            // 5.
            float durationFullCached = -1f;
            if (durationFullOverride > 0)
            {
                durationFullCached = durationFullOverride;
            }
            else if (definition.durationFull != null && definition.durationFull.f > 0)
            {
                durationFullCached = definition.durationFull.f;
            } 
            
            float durationUpdateCached = -1f;
            if (durationUpdateOverride > 0)
            {
                durationUpdateCached = durationUpdateOverride;
            }
            else if (definition.durationUpdate != null && definition.durationUpdate.f > 0)
            {
                durationUpdateCached = definition.durationUpdate.f;
            } 
            
            // Simulation time drives start and update times, while unscaled real time is stored
            // separately. The FX instance stays empty until one of the branches below sets it.
            UnitStatusState stateAdded = new UnitStatusState
            {
                id = GetNextStatusID(),
                keyHash = definition.keyHash,
                key = definition.key,
                definition = definition,
                durationFull = durationFullCached,
                durationUpdate = durationUpdateCached,
                timeOnStart = timeSimulation,
                timeOnUpdate = timeSimulation,
                source = source,
                fxInstance = null,
                timeOnStartUnscaled = Time.unscaledTimeAsDouble
            };

            if (!replacementRequired)
                stackableCountLocal += 1;
            
            if (logDebug)
            {
                string durationStatus = durationFullCached > 0f ? $"Expires in: {durationFullCached:0.##}" : $"Untimed";
                string updateStatus = definition.durationUpdate != null ? $"Updates in: {definition.durationUpdate.f:0.##}" : "Not updated";
                // Logging runs before the removal below, so the index still points at the instance
                // that is about to be replaced.
                string replacementStatus = replacementRequired ? $"Replaced oldest instance at index {stackableEarliestIndex} (started at {statesCurrent[stackableEarliestIndex].timeOnStart:0.##})" : $"Added new instance";
                Debug.Log($"UST | Unit {IDUtility.ToLog(unitPersistent)} gains status: {key} | Time on start: {timeSimulation:0.##} | {durationStatus} |  {updateStatus} | {replacementStatus}");
            }
      
            // The replaced instance is the earliest match, which may differ from the one whose FX
            // was taken. Its end effects run, as a cancellation, only when the definition restarts
            // on refresh.
            if (replacementRequired)
            {
                UnitStatusState stateObsolete = statesCurrent[stackableEarliestIndex];
                statesCurrent.RemoveAt(stackableEarliestIndex);

                if (definition.restartOnRefresh)
                {
                    OnStatusRemoved(unitPersistent, definition, stateObsolete, false);
                }
            }
            
            // Add updated lifetime struct
            statesCurrent.Add(stateAdded);
            
            // Skip FX and stat recalculation on simple updates that don't have onStart effects
            if (!replacementRequired || definition.restartOnRefresh)
            {
                // New instances and restart-on-refresh replacements get full start processing.
                // Other replacements skip start effects and stat refresh and only handle FX below.
                OnStatusAdded(unitPersistent, definition, stateAdded);
            }
            
            else if (definition.fxAttached != null)
            {
                // Reuse FX instance when adding a new status that can stack with existing and limit is reached
                // If status is distinct and replaces the unit, a new FX should be spawned through the main action
                if (fxReplacement != null)
                {
                    // The existing FX is carried over to the new instance instead of being spawned
                    // again; SetupForStatus binds it to the new state.
                    stateAdded.fxInstance = fxReplacement;
                    fxReplacement.SetupForStatus(stateAdded);
                }
                // Create FX if it doesn't exist but should - for instance, statuses added directly through the system handling hits a unit with composite link
                else
                {
                    // With no FX to reuse, one is spawned at the view's core position. It faces
                    // the view's forward direction and is parented to the view transform, so it
                    // follows the unit.
                    CombatView view = unitCombat.hasCombatView ? unitCombat.combatView.view : null;
                    if (view != null)
                    {
                        Transform transformView = view.transform;
                        Quaternion viewRotation = transformView.rotation;
                        Vector3 position = view.visualManager.GetCorePosition();
                        Vector3 dir = viewRotation * Vector3.forward;
                        AssetLinker fxInstance = AssetPoolUtility.ActivateInstance(definition.fxAttached.key, position, dir, transformView);
                        if (fxInstance != null)
                        {
                            stateAdded.fxInstance = fxInstance;
                            fxInstance.SetupForStatus(stateAdded);
                        }
                    }
                }
            }

            // Hidden statuses add no popup, matching their exclusion from the event log and the
            // tutorial.
            if (!definition.hidden)
            {
                CIViewCombatPopups.AddPopup("status_added", true, unitCombat, default(Vector3), false);
            }

            // Remove buildup if added instead here
            Dictionary<string, UnitStatusBuildup> buildupsUpdated =
                unitCombat.hasUnitStatusBuildups ? unitCombat.unitStatusBuildups.s : null;
            // Any pending buildup for this key is dropped once the status is applied, so earlier
            // progress cannot count toward the next application.
            if (buildupsUpdated != null && buildupsUpdated.ContainsKey(key))
            {
                buildupsUpdated.Remove(key);
            }
        }
#endregion

        #region Data

        /// <summary>
        /// Counts instances whose key hash matches the definition. Returns 0 for a null entity, a
        /// non-unit, a null definition, or a unit without a status component.
        /// </summary>
        public static int GetStatusCount(CombatEntity unitCombat, DataContainerUnitStatus definition)
        {
            if (unitCombat == null || !unitCombat.isUnitTag)
                return 0;
            
            if (definition == null || !unitCombat.hasUnitStatusStates)
                return 0;

            List<UnitStatusState> states = unitCombat.unitStatusStates.s;
            int count = 0;
            for (int i = 0, p = states.Count; i < p; i++)
            {
                if (states[i].keyHash == definition.keyHash)
                    count++;
            }

            return count;
        }
        
        /// <summary>
        /// Returns on the first matching hash without counting the rest; an unknown key returns
        /// false.
        /// </summary>
        public static bool IsStatusPresent(CombatEntity unitCombat, string key)
        {
            if (unitCombat == null || !unitCombat.isUnitTag)
                return false;
            
            if (!unitCombat.hasUnitStatusStates)
                return false;

            DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key);
            if (definition == null)
                return false;

            List<UnitStatusState> states = unitCombat.unitStatusStates.s;
            for (int i = 0, p = states.Count; i < p; i++)
            {
                if (states[i].keyHash == definition.keyHash)
                    return true;
            }
        
            return false;
        }

        /// <summary>
        /// Unlike the overload above, this scans the whole list so count holds the total number of
        /// matches; it returns true when at least one is found.
        /// </summary>
        public static bool IsStatusPresent(CombatEntity unitCombat, string key, out int count)
        {
            count = 0;
            
            if (unitCombat == null || !unitCombat.isUnitTag)
                return false;
            
            if (!unitCombat.hasUnitStatusStates)
                return false;

            DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key);
            if (definition == null)
                return false;

            List<UnitStatusState> states = unitCombat.unitStatusStates.s;
            
            for (int i = 0, p = states.Count; i < p; i++)
            {
                if (states[i].keyHash == definition.keyHash)
                    count += 1;
            }
        
            return count > 0;
        }

        public static int GetStatusCount(CombatEntity unitCombat, string key)
        {
            // A key with no definition yields 0, because the definition overload returns 0 for
            // null.
            DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key, true);
            return GetStatusCount(unitCombat, definition);
        }

        /// <summary>
        /// Shared result list returned by both GetStatusStatesGrouped overloads; each call clears
        /// and refills it, so callers must read it before the next call.
        /// </summary>
        private static List<UnitStatusStateGroup> statusStateGroups = new List<UnitStatusStateGroup>();
        
        public static List<UnitStatusStateGroup> GetStatusStatesGrouped(PersistentEntity unitPersistent, bool visibleOnly)
        {
            return GetStatusStatesGrouped(IDUtility.GetLinkedCombatEntity(unitPersistent), visibleOnly);
        }

        /// <summary>
        /// Builds one group per key hash. The first instance in list order is the group's
        /// representative, and count is the number of instances. Example: [A,B,A] gives
        /// [(A,2),(B,1)].
        /// </summary>
        public static List<UnitStatusStateGroup> GetStatusStatesGrouped(CombatEntity unitCombat, bool visibleOnly)
        {
            statusStateGroups.Clear();

            if (unitCombat == null)
                return statusStateGroups;
            
            List<UnitStatusState> states = unitCombat.hasUnitStatusStates ? unitCombat.unitStatusStates.s : null;
            // A null list or an empty list both return the cleared shared list.
            if (states is not { Count: > 0 })
                return statusStateGroups;

            for (int i = 0, p = states.Count; i < p; i++)
            {
                UnitStatusState state = states[i];

                DataContainerUnitStatus definition = state.definition;
                // Instances without a definition are skipped because hidden filtering and display
                // need the definition.
                if (definition == null)
                    continue;

                if (visibleOnly && definition.hidden)
                    continue;

                bool replacedGroup = false;
                for (int j = 0, q = statusStateGroups.Count; j < q; j++)
                {
                    UnitStatusStateGroup group = statusStateGroups[j];
                    if (group.stateFirst.keyHash == state.keyHash)
                    {
                        group.count++;
                        // The incremented group is assigned back into the list so the stored entry
                        // holds the new count.
                        statusStateGroups[j] = group;
                        replacedGroup = true;
                        break;
                    }
                }

                if (!replacedGroup)
                {
                    statusStateGroups.Add(new UnitStatusStateGroup {stateFirst = state, count = 1});
                }
            }

            return statusStateGroups;
        }
        
         #endregion
        
        #region Logic

        /// <summary>
        /// Runs each enabled start-effect block whose unit conditions all pass. It then refreshes
        /// cached stats when the status has stat offsets, notifies overlays and the combat
        /// controller, logs visible statuses, spawns attached FX and plays start audio.
        /// </summary>
        public static void OnStatusAdded(PersistentEntity unitPersistent, DataContainerUnitStatus definition, UnitStatusState state)
        {
            if (definition == null)
                return;
            
            if (definition.debug && DataShortcuts.sim.logCombatUnitStatus)
            {
                string overviewStatOffsets = definition.statOffsets != null ? " | + Stat offsets" : string.Empty;
                string overviewFunctionsOnStart = definition.effectsOnStart != null ? " | + Functions" : string.Empty;
                Debug.Log($"UST | Unit {IDUtility.ToLog(unitPersistent)} processing gain of status {definition.key}{overviewFunctionsOnStart}{overviewStatOffsets}");
            }

            List<DataBlockUnitStatusEffectConditional> list = definition.effectsOnStart;
            if (list != null)
            {
                for (int i = 0, p = list.Count; i < p; i++)
                {
                    DataBlockUnitStatusEffectConditional block = list[i];

                    if (block == null || !block.enabled)
                        continue;

                    bool conditionSatisfied = true;
                    // Every non-null condition must pass; null entries are ignored, and a null or
                    // empty list lets the block apply.
                    if (block.triggerCheckUnit != null && block.triggerCheckUnit.Count > 0)
                    {
                        foreach (ICombatUnitValidationFunction condition in block.triggerCheckUnit)
                        {
                            if (condition != null && !condition.IsValid(unitPersistent))
                            {
                                conditionSatisfied = false;
                                break;
                            }
                        }
                    }
                    
                    if (conditionSatisfied)
                        ApplyEffectBlock(unitPersistent, block);
                }
            }
            
            if (definition.statOffsets != null)
            {
                // The stat cache is refreshed after the effect blocks run, so stat changes made by
                // those functions are included.
                DataHelperStats.RefreshStatCacheForUnit(unitPersistent);
            }

            // The combat entity is looked up again from the persistent link; the overlay, event
            // log, FX and audio steps below all use it.
            CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
            CIHelperOverlays.OnUnitStatusChange(unitCombat);
            CIControllerCombat.OnUnitStatusUpdate(unitPersistent);
            
            if (!definition.hidden)
            {
                CIViewCombatEventLog.AddMessageEventUnit(unitCombat, $"+ {definition.textName}");
            }
            
            // The FX is activated at the view's core position, faces the view's forward direction,
            // and is parented to the view transform.
            if (definition.fxAttached != null)
            {
                CombatView view = unitCombat.hasCombatView ? unitCombat.combatView.view : null;
                if (view != null)
                {
                    Transform transformView = view.transform;
                    Quaternion viewRotation = transformView.rotation;
                    Vector3 position = view.visualManager.GetCorePosition();
                    Vector3 dir = viewRotation * Vector3.forward;
                    AssetLinker fxInstance = AssetPoolUtility.ActivateInstance(definition.fxAttached.key, position, dir, transformView);
                    if (fxInstance != null)
                    {
                        state.fxInstance = fxInstance;
                    }
                }
            }

            if (definition.audio != null && !string.IsNullOrEmpty(definition.audio.audioOnStart))
            {
                // Like the removal path, this checks hasCombatView before reading the view.
                CombatView view = unitCombat.hasCombatView ? unitCombat.combatView.view : null;
                if (view != null)
                {
                    AudioUtility.CreateLinkedAudioEvent(definition.audio.audioOnStart, view.transform);
                }
            }
        }

        /// <summary>
        /// End-side counterpart of OnStatusAdded. completed separates natural completion from
        /// cancellation; each end block chooses which of the two cases it runs for.
        /// </summary>
        public static void OnStatusRemoved(PersistentEntity unitPersistent, DataContainerUnitStatus definition, UnitStatusState state, bool completed)
        {
            if (definition == null)
                return;
            
            if (definition.debug && DataShortcuts.sim.logCombatUnitStatus)
            {
                string overviewStatOffsets = definition.statOffsets != null ? " | - Stat offsets" : string.Empty;
                string overviewFunctionsOnEnd = definition.effectsOnEnd != null ? " | - Functions" : string.Empty;
                Debug.Log($"UST | Unit {IDUtility.ToLog(unitPersistent)} processing loss of status {definition.key}{overviewFunctionsOnEnd}{overviewStatOffsets}");
            }

            List<DataBlockUnitStatusEffectOnEnd> list = definition.effectsOnEnd;
            if (list != null)
            {
                for (int i = 0, p = list.Count; i < p; i++)
                {
                    DataBlockUnitStatusEffectOnEnd block = list[i];
                    
                    if (block == null || !block.enabled)
                        continue;

                    // Example: a removal through RemoveStatus passes false, so a block with
                    // triggerOnCancel false and triggerOnCompletion true is skipped.
                    if (completed)
                    {
                        if (!block.triggerOnCompletion)
                            continue;
                    }
                    else
                    {
                        if (!block.triggerOnCancel)
                            continue;
                    }

                    // Every non-null condition must pass; null entries are ignored, and a null or
                    // empty list lets the block apply.
                    bool conditionSatisfied = true;
                    if (block.triggerCheckUnit != null && block.triggerCheckUnit.Count > 0)
                    {
                        foreach (ICombatUnitValidationFunction condition in block.triggerCheckUnit)
                        {
                            if (condition != null && !condition.IsValid(unitPersistent))
                            {
                                conditionSatisfied = false;
                                break;
                            }
                        }
                    }
                    
                    if (conditionSatisfied)
                        ApplyEffectBlock(unitPersistent, block);
                }
            }

            if (definition.statOffsets != null)
            {
                // Recomputing the stat cache after the instance has left the list drops its stat
                // offsets from the cached values.
                DataHelperStats.RefreshStatCacheForUnit(unitPersistent);
            }

            CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
            CIHelperOverlays.OnUnitStatusChange(unitCombat);
            CIControllerCombat.OnUnitStatusUpdate(unitPersistent);
            
            if (state.fxInstance != null)
            {
                if (DataShortcuts.sim.logCombatUnitStatus && definition.debug)
                {
                    Debug.Log($"Asset {state.fxInstance.name} removed from removed status {state.key} (added on {state.timeOnStart:0.##})");
                }
                // The attached FX goes back to the asset pool rather than being destroyed.
                state.fxInstance.ReturnToPool();
            }
            
            // Stop audio is tied to the view transform, so it plays only when the unit has a
            // combat view.
            if (definition.audio != null && !string.IsNullOrEmpty(definition.audio.audioOnStop) && unitCombat.hasCombatView)
            {
                CombatView view = unitCombat.combatView.view;
                if (view != null)
                {
                    AudioUtility.CreateLinkedAudioEvent(definition.audio.audioOnStop, view.transform);
                }
            }
        }
        
        #endregion

        #region Effects

        public static void ApplyEffectBlock(PersistentEntity unitPersistentHost, DataBlockUnitStatusEffect effect)
        {
            // Host functions run first, then the blackboard blocks. A host with no linked combat
            // entity gets neither, because blackboard lookups need the combat entity.
            if (effect == null || unitPersistentHost == null)
                return;

            CombatEntity unitCombatHost = IDUtility.GetLinkedCombatEntity(unitPersistentHost);
            if (unitCombatHost == null)
                return;

            // Execute actions on host
            if (effect.functionsOnHost != null)
            {
                foreach (ICombatFunctionTargeted function in effect.functionsOnHost)
                {
                    if (function == null) 
                        continue;

                    function.Run(unitPersistentHost);
                }
            }
            
            // Execute actions on blackboard units
            if (effect.functionsOnBlackboard != null)
            {
                foreach (DataBlockUnitStatusEffectBlackboard block in effect.functionsOnBlackboard)
                {
                    // Indexed blocks act on every entity listed under the blackboard key, while
                    // other blocks act on the single entity stored there. Missing entities are
                    // filtered out in ApplyEffectToBlackboardUnit.
                    if (block.indexed)
                    {
                        List<CombatEntity> unitsCopied = ScenarioUtility.GetEntitiesFromBlackboard(unitCombatHost, block.key);
                        if (unitsCopied != null && unitsCopied.Count > 0)
                        {
                            foreach (CombatEntity unitCombatTarget in unitsCopied)
                            {
                                PersistentEntity unitPersistentBlackboard =
                                    IDUtility.GetLinkedPersistentEntity(unitCombatTarget);
                                ApplyEffectToBlackboardUnit(block, unitPersistentHost, unitCombatHost,
                                    unitPersistentBlackboard, unitCombatTarget);
                            }
                        }
                    }
                    else
                    {
                        CombatEntity unitCombatBlackboard =
                            ScenarioUtility.GetEntityFromBlackboard(unitCombatHost, block.key);
                        PersistentEntity unitPersistentBlackboard =
                            IDUtility.GetLinkedPersistentEntity(unitCombatBlackboard);
                        ApplyEffectToBlackboardUnit(block, unitPersistentHost, unitCombatHost,
                            unitPersistentBlackboard, unitCombatBlackboard);
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies one blackboard block to one target: its functions, FX placed between host and
        /// target, and an optional damage event aimed along the host-to-target line. A missing
        /// target skips all three.
        /// </summary>
        private static void ApplyEffectToBlackboardUnit(DataBlockUnitStatusEffectBlackboard block, PersistentEntity unitPersistentHost, CombatEntity unitCombatHost, PersistentEntity unitPersistentBlackboard, CombatEntity unitCombatBlackboard)
        {
            if (block == null)
                return;
            
            if (unitCombatBlackboard == null || unitPersistentBlackboard == null)
                return;
            
            // Execute actions on target - these can be functions on the interactable for example
            if (block.functions != null)
            {
                foreach (ICombatFunctionTargeted function in block.functions)
                {
                    if (function == null) 
                        continue;

                    function.Run(unitPersistentBlackboard);
                }
            }
            
                    
            Vector3 posHost = UnitUtilities.GetCenterPoint(unitCombatHost);
            Vector3 posTarget = UnitUtilities.GetCenterPoint(unitCombatBlackboard);
            // Unity's normalized returns a zero vector when host and target centers coincide, so
            // the damage event then gets a zero facing.
            Vector3 dirLink = (posTarget - posHost).normalized;
            
            // Create FX on target 
            if (block.fx != null)
            {
                foreach (DataBlockAssetInterpolated dataBlockAsset in block.fx)
                {
                    if (dataBlockAsset == null) 
                        continue;

                    // Each asset derives its own position, direction and scale from the two center
                    // points, and its configured delay is passed to the pool.
                    dataBlockAsset.GetFXTransform(posHost, posTarget, out Vector3 position, out Vector3 dir, out Vector3 scale);
                    AssetPoolUtility.ActivateInstance(dataBlockAsset.key, position, dir, scale, null, true, false, false, false, null, null, dataBlockAsset.delay);
                }
            }
            
            // Apply custom damage event to unit
            if (block.damageEventDirectional != null)
            {
                // The damage event is created for the target. Its facing is the host-to-target
                // direction, and the host's ID is recorded as the event source.
                CombatEntity damageEventCurrent = block.damageEventDirectional.CreateDamageEvent(unitPersistentBlackboard);
                damageEventCurrent.ReplaceFacing(dirLink);
                damageEventCurrent.AddEventSourceEntity(unitCombatHost.id.id);
            }
        }

        #endregion

        #region Descriptions

        /// <summary>
        /// Shared buffer for header and description text. GetStatusDescriptionEmbedded clears it,
        /// so anything built here must be turned into a string before that call.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Keys already described during one AppendFunctionDescriptionsFromSubsystem call; cleared
        /// at its start so each subsystem is described from scratch.
        /// </summary>
        private static HashSet<string> statusKeysDisplayed = new HashSet<string>();

        /// <summary>
        /// Appends one description per distinct status key in a fixed order: projectile buildup,
        /// then action function blocks, then general function blocks. Each description is preceded
        /// by three newlines, and a key appears only at its first occurrence.
        /// </summary>
        public static void AppendFunctionDescriptionsFromSubsystem(DataContainerSubsystem subsystemBlueprint, StringBuilder sbInput)
        {
            if (subsystemBlueprint == null || sbInput == null)
                return;

            statusKeysDisplayed.Clear();

            if (subsystemBlueprint.projectileProcessed?.statusBuildup != null)
            {
                string statusKey = subsystemBlueprint.projectileProcessed.statusBuildup.key;
                if (!string.IsNullOrEmpty(statusKey) && !statusKeysDisplayed.Contains(statusKey))
                {
                    statusKeysDisplayed.Add(statusKey);
                    string description = GetStatusDescriptionEmbedded(statusKey, true, true, null);
                    if (!string.IsNullOrEmpty(description))
                    {
                        sbInput.Append("\n\n\n");
                        sbInput.Append(description);
                    }
                }
            }

            if (subsystemBlueprint.functionsProcessed?.action != null)
            {
                foreach (DataBlockSubsystemFunctionsAction block in subsystemBlueprint.functionsProcessed.action)
                {
                    if (block == null || block.functions == null || block.actionKeys == null || block.actionKeys.Count == 0)
                        continue;

                    // Header state is reset for each action block and built lazily, only once a
                    // describable status is found in that block.
                    bool headerCreated = false;
                    string header = null;
                    DataContainerAction actionDefinition = null;
                    // The first action with UI data names the header. Without such an action no
                    // header is built.
                    foreach (string actionKey in block.actionKeys)
                    {
                        DataContainerAction actionCandidate = DataMultiLinker<DataContainerAction>.GetEntry(actionKey);
                        if (actionCandidate != null && actionCandidate.dataUI != null)
                        {
                            actionDefinition = actionCandidate;
                            break;
                        }
                    }

                    foreach (ISubsystemFunctionAction function in block.functions)
                    {
                        if (function == null)
                            continue;

                        bool statusFound = false;
                        string statusKey = null;
                        // Action functions can name a status directly or through nested owner
                        // functions. A key is marked as displayed before its definition is
                        // checked, so a key with no definition is also never retried later.
                        if (function is SubsystemStatusAddWithAction functionStatusAdd && !statusKeysDisplayed.Contains(functionStatusAdd.key))
                        {
                            statusFound = true;
                            statusKey = functionStatusAdd.key;
                            statusKeysDisplayed.Add(statusKey);
                        }
                        else if (function is SubsystemFunctionModifyOwner functionModifyOwner && functionModifyOwner.functions != null)
                        {
                            foreach (ICombatFunctionTargeted functionTargeted in functionModifyOwner.functions)
                            {
                                if (functionTargeted == null)
                                    continue;

                                if (functionTargeted is CombatUnitStatusAdd functionUnitStatusAdd && !statusKeysDisplayed.Contains(functionUnitStatusAdd.key))
                                {
                                    statusFound = true;
                                    statusKey = functionUnitStatusAdd.key;
                                    statusKeysDisplayed.Add(statusKey);
                                    // Only the first undisplayed status in a nested owner list is
                                    // taken here. Example: nested adds for X then Y give only X;
                                    // the general section below still takes every key.
                                    break;
                                }
                            }
                        }

                        if (!statusFound || string.IsNullOrEmpty(statusKey))
                            continue;

                        DataContainerUnitStatus definition = DataMultiLinker<DataContainerUnitStatus>.GetEntry(statusKey);
                        if (definition == null)
                            continue;

                        // The header is built once per action block. It uses the action's display
                        // name and the highlight color tag of the first status found, and it is
                        // reused for later statuses in the same block.
                        if (!headerCreated && actionDefinition != null)
                        {
                            sb.Clear();
                            sb.Append("[-][cc]");
                            sb.Append("   ///   ");
                            sb.Append("[b]");
                            sb.Append(actionDefinition.dataUI.textName);
                            sb.Append("[/b][");
                            sb.Append(definition.colorTagHighlight);
                            sb.Append("][ff]");
                            headerCreated = true;
                            // The header is copied to a string here because the following
                            // description call clears the shared buffer.
                            header = sb.ToString();
                        }

                        // Statuses in an action block are prefixed with that block's header;
                        // statuses from the projectile or general sections get no prefix.
                        string description = GetStatusDescriptionEmbedded(statusKey, true, true, header);
                        if (!string.IsNullOrEmpty(description))
                        {
                            sbInput.Append("\n\n\n");
                            sbInput.Append(description);
                        }
                    }
                }
            }

            if (subsystemBlueprint.functionsProcessed?.general != null)
            {
                foreach (DataBlockSubsystemFunctionsGeneral block in subsystemBlueprint.functionsProcessed.general)
                {
                    if (block == null || block.functions == null)
                        continue;

                    foreach (ISubsystemFunctionGeneral function in block.functions)
                    {
                        // General blocks are only searched through nested owner functions, and
                        // unlike the action section every undisplayed status key is described, not
                        // just the first.
                        if (function is SubsystemFunctionModifyOwner functionModifyOwner && functionModifyOwner.functions != null)
                        {
                            foreach (ICombatFunctionTargeted functionTargeted in functionModifyOwner.functions)
                            {
                                if (functionTargeted is CombatUnitStatusAdd functionUnitStatusAdd && !statusKeysDisplayed.Contains(functionUnitStatusAdd.key))
                                {
                                    statusKeysDisplayed.Add(functionUnitStatusAdd.key);
                                    string description = GetStatusDescriptionEmbedded(functionUnitStatusAdd.key, true, true, null);
                                    if (!string.IsNullOrEmpty(description))
                                    {
                                        sbInput.Append("\n\n\n");
                                        sbInput.Append(description);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public static string GetStatusDescriptionEmbedded(string statusKey, bool appendIcon = true, bool appendColorTag = true, string prefix = null)
        {
            // A key with no definition leads to a null return, which callers treat as nothing to
            // append.
            return GetStatusDescriptionEmbedded(DataMultiLinker<DataContainerUnitStatus>.GetEntry(statusKey), appendIcon, appendColorTag, prefix);
        }

        /// <summary>
        /// Builds tagged text in this order: optional color tag, optional sprite icon tag, optional
        /// prefix, then a bold name line and the description. The shared buffer is cleared first.
        /// </summary>
        public static string GetStatusDescriptionEmbedded(DataContainerUnitStatus definition, bool appendIcon = true, bool appendColorTag = true, string prefix = null)
        {
            if (definition == null)
                return null;

            sb.Clear();

            // The color tag is used only when requested and the definition has a non-empty
            // highlight tag.
            bool colorTagUsed = appendColorTag && !string.IsNullOrEmpty(definition.colorTagHighlight);
            if (colorTagUsed)
            {
                sb.Append("[");
                sb.Append(definition.colorTagHighlight);
                sb.Append("]");
            }

            bool iconUsed = appendIcon && !string.IsNullOrEmpty(definition.icon);
            if (iconUsed)
            {
                sb.Append("[sp=");
                sb.Append(definition.icon);
                sb.Append("]");
            }

            bool prefixUsed = !string.IsNullOrEmpty(prefix);
            if (prefixUsed)
                sb.Append(prefix);

            // The blank-line separator appears only if something was written before the name.
            // Example: no color tag, empty icon and no prefix start the text directly with the
            // bold name.
            if (colorTagUsed || iconUsed || prefixUsed)
                sb.Append("\n\n");

            sb.Append("[b]");
            sb.Append(definition.textName);
            sb.Append("[/b]\n[cc]");
            sb.Append(definition.textDesc);
            sb.Append("[ff]");

            // The closing tag depends only on appendColorTag, so it is appended even when the
            // definition's highlight tag was empty and no opening tag was written.
            if (appendColorTag)
                sb.Append("[-]");

            // Returns a new string; the buffer itself is reused by the next call.
            return sb.ToString();
        }

        #endregion
    }
}
