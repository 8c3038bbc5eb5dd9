/*
 * Central helper for combat actions: a static registry maps string keys from action data to event
 * and validation delegates, and the rest of the class reads DataContainerAction entries to build
 * action entities, decide which actions a unit may use, and decide when reactions fire. Setup must
 * run before events can be found, since it fills the registry with the default bindings.
 * InstantiateAction copies data blocks onto a new entity, expands timed functions, then runs
 * creation events through the same registry that the start, end and dispose helpers use.
 * IsAvailable is the shared gate behind GetAvailableActions, IsAvailableAtTime and IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Entitas;
using Entitas.VisualDebugging.Unity;
using Sirenix.OdinInspector;
using UnityEngine.Video;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

using PhantomBrigade.Combat;

namespace PhantomBrigade.Data
{
    public static class DataHelperAction
    {
        /// <summary>
        /// Registry of combat event handlers keyed by the strings listed in action data; a key maps
        /// to exactly one delegate, and registering a key again replaces the earlier one.
        /// </summary>
        private static Dictionary<string, CombatActionDelegate> combatActionEvents = new Dictionary<string, CombatActionDelegate>();
        /// <summary>
        /// Validation handlers, looked up by the keys in eventsOnValidation; a key absent here
        /// makes InvokeCombatEventValidation return false.
        /// </summary>
        private static Dictionary<string, CombatActionValidationDelegate> combatActionValidationEvents = new Dictionary<string, CombatActionValidationDelegate>();
        /// <summary>
        /// Per-unit random angle offsets in the range 0 to 1, keyed by internal unit name and
        /// filled lazily by GetReactionDirection; nothing in this class removes entries, so a unit
        /// keeps its offset once computed.
        /// </summary>
        private static Dictionary<string, float> angleOffsetByID = new Dictionary<string, float>();
        /// <summary>
        /// Single list reused by every GetAvailableActions call; it is cleared at the start of each
        /// call, so a caller still holding the returned list sees its contents change on the next
        /// call.
        /// </summary>
        private static List<string> availableActions = null;
        /// <summary>
        /// Substrings of action keys that are refused while a heavyweight-tagged, unwrecked part
        /// sits in the right equipment socket; matching uses Contains, so any key holding one of
        /// these words anywhere is affected.
        /// </summary>
        private static HashSet<string> keysBlockedByUltraheavy = new HashSet<string>() { "secondary", "melee", "fallback" };

        /// <summary>
        /// Must run before combat events are dispatched, since InvokeCombatEvent only finds keys
        /// already registered; calling it again re-adds the same bindings through the replacement
        /// branch and logs each one.
        /// </summary>
        public static void Setup()
        {
            LoadDefaultCombatActions();
        }

        /// <summary>
        /// Preload some default actions.
        /// </summary>
        private static void LoadDefaultCombatActions()
        {
            // Each key here is the string that action data lists in its event arrays; the last
            // line registers the one built-in validation check.
            AddCombatAction("On_Ejection", CombatActionEvent.OnEjection);
            AddCombatAction("On_Retreat", CombatActionEvent.OnRetreat);
            AddCombatAction("Crash_Unit", CombatActionEvent.CrashUnit);
            AddCombatAction("Destroy_Actions", CombatActionEvent.DestroyUnlockedActions);
            AddCombatAction("OnCrashStop", CombatActionEvent.OnCrashEnd);
            AddCombatAction("OnCrashStart", CombatActionEvent.OnCrashStart);
            AddCombatAction("OnScrambleGuidance", CombatActionEvent.OnScrambleGuidance);
            AddCombatAction("OnBeamReflectStart", CombatActionEvent.OnBeamReflectStart);
            AddCombatAction("OnBeamReflectEnd", CombatActionEvent.OnBeamReflectEnd);
            AddCombatValidationFunction("IsRetreatAvailable", CombatActionValidationEvent.IsRetreatAvailable);
        }

        public static void AddCombatAction(string key, CombatActionDelegate actionDelegate)
        {
            // Null or empty keys are ignored without a log, so such an entry can never be bound.
            if(string.IsNullOrEmpty(key))
            {
                return;
            }

            if(!combatActionEvents.ContainsKey(key))
            {
                combatActionEvents.Add(key, actionDelegate);
            }
            else
            {
                // An existing binding is overwritten rather than rejected, so a later registration
                // overrides a default; the log names both methods.
                Debug.Log($"Replacing action binding {key}: {combatActionEvents[key].Method} with {actionDelegate.Method}");
                combatActionEvents[key] = actionDelegate;
            }
        }

        public static void AddCombatValidationFunction(string key, CombatActionValidationDelegate actionDelegate)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // Same add-or-replace rule as AddCombatAction, applied to the validation registry.
            if (!combatActionValidationEvents.ContainsKey(key))
            {
                combatActionValidationEvents.Add(key, actionDelegate);
            }
            else
            {
                Debug.Log($"Replacing action validation binding {key}: {combatActionValidationEvents[key].Method} with {actionDelegate.Method}");
                combatActionValidationEvents[key] = actionDelegate;
            }
        }

        public static void InvokeCombatEvent(CombatEntity combatEntity, ActionEntity action, string key)
        {
            // The action argument is not checked and may be null; only the unit and key are
            // required.
            if(combatEntity == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            // Unknown keys are logged as warnings and skipped, so one missing binding does not
            // stop a caller's loop over the remaining keys.
            if (combatActionEvents.ContainsKey(key))
            {
                combatActionEvents[key].Invoke(combatEntity, action);
            }
            else
            {
                Debug.LogWarning("Combat action event failed: " + key + " not found");
            }
        }

        public static bool InvokeCombatEventValidation(CombatEntity combatEntity, string key)
        {
            // Only unit-tagged entities are validated; anything else fails, which makes
            // IsAvailable treat the action as unavailable.
            if(combatEntity == null || !combatEntity.isUnitTag)
            {
                Debug.LogWarning("Combat action validation failed due to null or invalid entity");
                return false;
            }

            // A missing or unregistered key returns false rather than true, so an unknown name in
            // eventsOnValidation disables the action instead of being passed over.
            if (string.IsNullOrEmpty(key) || !combatActionValidationEvents.ContainsKey(key))
            {
                Debug.LogWarning("Combat action validation failed for key " + key);
                return false;
            }

            return combatActionValidationEvents[key].Invoke(combatEntity);
        }

        public static void InvokePartEvents(string context, ActionEntity action, CombatEntity unitCombat)
        {
            // Destroyed or hidden units, and units whose persistent entity is missing or not
            // functional, skip part events entirely.
            if(unitCombat == null || action == null || unitCombat.isDestroyed || unitCombat.isHidden)
            {
                return;
            }

            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            
            if(unitPersistent == null || !unitPersistent.isFunctional)
            {
                return;
            }

            // Every part fitted to the unit receives the same context string and action, and each
            // part handles it on its own.
            var partEntities = EquipmentUtility.GetPartsInUnit(unitPersistent);
            foreach (var entity in partEntities)
            {
                EquipmentUtility.OnPartEventAction(entity, context, action);
            }
        }

        /// <summary>
        /// Create new action based on provided action data file
        /// </summary>
        private static ActionEntity InstantiateAction(DataContainerAction data, CombatEntity unitCombat, string dataKey, float startTime, bool refreshScenarioState = true, bool adjustTimeline = false)
        {
            // The entity is created first and its data links attached; every later step reads the
            // same DataContainerAction passed in.
            ActionEntity newEntity = Contexts.sharedInstance.action.CreateEntity();

            newEntity.ReplaceDataKeyAction(dataKey);
            newEntity.ReplaceDataLinkAction(data);
            newEntity.ReplaceDataLinkActionCore(data.dataCore);
            newEntity.ReplaceDataLinkActionUI(data.dataUI);
            // Locked actions later pass IsValid without any owner or availability checks.
            newEntity.isLocked = data.dataCore.locking;

            newEntity.AddExecutionStage(0);

            // Double sets both track flags, which is the only case IsAvailableAtTime treats as
            // blocking; Primary or Secondary sets just one.
            if (data.dataCore.trackType == TrackType.Primary || data.dataCore.trackType == TrackType.Double)
                newEntity.isOnPrimaryTrack = true;
            if (data.dataCore.trackType == TrackType.Secondary || data.dataCore.trackType == TrackType.Double)
                newEntity.isOnSecondaryTrack = true;

            if (data.dataMovement != null)
            {
                newEntity.ReplaceDataLinkActionMovement(data.dataMovement);
            }

            // The persistent unit is fetched even without equipment data because the duration
            // lookup below also uses it.
            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            EquipmentEntity partEntity = null;
            if (data.dataEquipment != null)
            {
                newEntity.ReplaceDataLinkActionEquipment(data.dataEquipment);
                // When the part is missing the action is still created, only without an
                // ActiveEquipmentPart link, and its duration then comes from the input selection
                // or falls back to 1.
                if (data.dataEquipment.partUsed)
                {
                    partEntity = EquipmentUtility.GetPartInUnit(unitPersistent, data.dataEquipment.partSocket);
                    if (partEntity == null)
                    {
                        Debug.LogWarning("Failed to fetch equipment from socket "+ data.dataEquipment.partSocket+ " on unit "+ unitPersistent.nameInternal.s + " for action "+ newEntity.dataKeyAction.s+", or failed to fetch activation subsystem on that part");
                    }
                    else
                    {
                        newEntity.ReplaceActiveEquipmentPart(partEntity.id.id);
                    }
                }
            }

            if (data.dataCustom != null)
            {
                newEntity.ReplaceDataLinkActionCustom(data.dataCustom);
            }

            // A duration of zero or less is replaced with 1; for example a Data-type duration of 0
            // becomes 1.
            float duration = GetPaintedActionDuration(data, unitPersistent, partEntity);
            if (duration <= 0f)
            {
                duration = 1f;
            }

            newEntity.ReplaceDuration(duration);
            newEntity.ReplaceStartTime(startTime);
            newEntity.ReplaceActionOwner(unitCombat.id.id);

            // Each flag is true only for a non-null, non-empty list; an empty list counts the same
            // as a missing one.
            newEntity.hasEventsOnStart = data.dataCore.eventsOnStart != null && data.dataCore.eventsOnStart.Count > 0;
            newEntity.hasEventsOnEnd = data.dataCore.eventsOnEnd != null && data.dataCore.eventsOnEnd.Count > 0;
            newEntity.hasEventsOnDispose = data.dataCore.eventsOnDispose != null && data.dataCore.eventsOnDispose.Count > 0;
            newEntity.hasVisualsOnStart = data.dataVisualsOnStart != null;

            if (data.functionsTimed != null)
            {
                List<FunctionTimed> functionComponent;
                
                // For a freshly created entity hasFunctionsTimed is false, so a new list sized to
                // the data count is used; otherwise entries are appended to the existing list.
                if (!newEntity.hasFunctionsTimed)
                {
                    functionComponent = new List<FunctionTimed>(data.functionsTimed.Count);
                }
                else
                {
                    functionComponent = newEntity.functionsTimed.list;
                }
                
                newEntity.ReplaceFunctionsTimed(functionComponent);

                foreach (var functionData in data.functionsTimed)
                {
                    // Times are clamped into 0..1, so 1.3 in data becomes 1 and -0.2 becomes 0.
                    float functionTime = Mathf.Clamp01(functionData.timeNormalized);
                    if (functionData.repeat == null)
                    {
                        // Without a repeat block each entry yields one FunctionTimed, its
                        // functions passed through UtilitiesYAML.CloneThroughYaml for this entry
                        // alone.
                        functionComponent.Add(new FunctionTimed()
                        {
                            timeNormalized = functionTime,
                            completed = false,
                            functions = UtilitiesYAML.CloneThroughYaml(functionData.functions)
                        });
                    }
                    else
                    {
                        // Repeat count is clamped to 1..100. Example: timeNormalized 0.2, count 3,
                        // timeNormalizedEnd 0.8 gives timeLength = clamp(0.8, 0.2, 1) - 0.2 = 0.6
                        // and entries at 0.2, 0.5 and 0.8.
                        int count = Mathf.Clamp(functionData.repeat.count, 1, 100);
                        // The 0.01 floor keeps the end clamp's lower bound above zero when the
                        // start is 0; with start 0 and end 0 the span becomes 0.01, so repeats
                        // spread across 0 to 0.01.
                        float timeCountAdjusted = Mathf.Max(functionTime, 0.01f);
                        float timeLength = Mathf.Clamp(functionData.repeat.timeNormalizedEnd, timeCountAdjusted, 1f) - functionTime;
                        
                        for (int repeatIndex = 0; repeatIndex < count; repeatIndex++)
                        {
                            // With a single repeat progress is 0 and the one entry lands at the
                            // start time; otherwise progress steps evenly from 0 to 1 inclusive.
                            float repeatProgress = count > 1 ? (float)repeatIndex / (float)(count - 1) : 0f;
                            float functionTimeRepeated = functionTime + repeatProgress * timeLength;
                            functionComponent.Add(new FunctionTimed()
                            {
                                timeNormalized = functionTimeRepeated,
                                completed = false,
                                functions = UtilitiesYAML.CloneThroughYaml(functionData.functions)
                            });
                        }
                    }
                }
            }

            // Only the selected-action path can request this, using the simulation setting read in
            // InstantiateSelectedActionEntity.
            if (adjustTimeline)
            {
                CIViewCombatTimeline.ins.OnActionPlacementForceUpdate(newEntity);
            }

            // Creation events and functions run after the entity is fully built, so handlers see
            // its duration, owner, tracks and timed functions.
            if (data.dataCore.eventsOnCreation != null)
            {
                foreach(var item in data.dataCore.eventsOnCreation)
                {
                    InvokeCombatEvent(unitCombat, newEntity, item);
                }
            }

            if(data.dataCore.functionsOnCreation != null)
            {
                foreach(var item in data.dataCore.functionsOnCreation)
                {
                    item.Run(unitCombat, newEntity);
                }
            }

            // Projection is flagged for refresh on every creation, whether or not the scenario
            // refresh below happens.
            ActionProjectionSystem.ForceNextUpdate();

            // Checked after the creation events and functions, so a scheduled attack or
            // extrapolated movement flag they leave on the new entity suppresses the scenario
            // state refresh.
            if(refreshScenarioState && !newEntity.hasScheduledAttack && !newEntity.isMovementExtrapolated)
            {
                CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnActionCreated);
            }

            return newEntity;
        }

        public static ActionEntity InstantiateAction(CombatEntity combatEntity, string actionKey, float startTime, out bool valid, bool refreshScenarioState = true)
        {
            // valid is false only when no action data exists for the key; a non-null result always
            // comes with valid true.
            valid = true;
            
            var dataEntry = DataMultiLinker<DataContainerAction>.GetEntry(actionKey, true);
            if (dataEntry == null)
            {
                valid = false;
                return null;
            }
            
            return InstantiateAction(dataEntry, combatEntity, actionKey, startTime, refreshScenarioState);
        }

        public static ActionEntity InstantiateSelectedActionEntity(CombatEntity combatEntity, float startTime, out bool valid, bool refreshScenarioState = true)
        {
            valid = true;

            // Needs a selected action in the input context; its lookupKey is the data key to
            // instantiate.
            if (!Contexts.sharedInstance.input.hasSelectedAction)
            {
                valid = false;
                return null;
            }
            
            string actionKey = Contexts.sharedInstance.input.selectedAction.lookupKey;
            var dataEntry = DataMultiLinker<DataContainerAction>.GetEntry(actionKey, true);
            
            if (dataEntry == null)
            {
                valid = false;
                return null;
            }

            // Unlike the key-based overload, this path passes the timeline adjustment setting, so
            // the timeline view may be forced to update on placement.
            bool adjustTimeline = DataShortcuts.sim.timelineAdjustmentPatchOnPlacement;
            return InstantiateAction(dataEntry, combatEntity, actionKey, startTime, true, adjustTimeline);
        }

        public static Vector2 GetReactionRange(DataContainerAction actionData, DataContainerAction dependencyData, PersistentEntity unitPersistent)
        {
            // Any missing input yields the range (0, 0), which also bypasses the minimum-width
            // rule at the end.
            if (actionData == null || dependencyData == null || unitPersistent == null)
            {
                return Vector2.zero;
            }

            // The base range comes from the action's own range_min and range_max values, each
            // defaulting to 0.
            actionData.TryGetFloat("range_min", out float rangeMin, 0f);
            actionData.TryGetFloat("range_max", out float rangeMax, 0f);

            // With the range_from_equipment flag, the part in the dependency's socket adds its
            // range: effectivenessData y and z when present, otherwise the cached wpn_range_min
            // and wpn_range_max stats.
            if (actionData.IsFlagPresent("range_from_equipment") && dependencyData.dataEquipment != null && dependencyData.dataEquipment.partUsed)
            {
                EquipmentEntity partEntity = EquipmentUtility.GetPartInUnit(unitPersistent, dependencyData.dataEquipment.partSocket);
                if (partEntity != null)
                {
                    if (partEntity.hasEffectivenessData)
                    {
                        Vector4 effectivenessData = partEntity.effectivenessData.ranges;
                        rangeMin += effectivenessData.y;
                        rangeMax += effectivenessData.z;
                    }
                    else
                    {
                        rangeMin += DataHelperStats.GetCachedStatForPart("wpn_range_min", partEntity);
                        rangeMax += DataHelperStats.GetCachedStatForPart("wpn_range_max", partEntity);
                    }
                }
            }

            // The multiplier scales the band around its middle. Example: min 10, max 50,
            // multiplier 0.5 gives middle 30, min 20, max 40. Mathf.Lerp clamps its t to 0..1, so
            // a multiplier of 0 or less collapses both ends onto the middle.
            if (actionData.TryGetFloat("range_multiplier", out float rangeMultiplier, 1f) && !UtilityMath.RoughlyEqual(rangeMultiplier, 1f))
            {
                float middle = (rangeMin + rangeMax) * 0.5f;
                rangeMin = Mathf.Lerp(middle, rangeMin, rangeMultiplier);
                rangeMax = Mathf.Lerp(middle, rangeMax, rangeMultiplier);
            }

            // Final rules: minimum never below 0 and maximum at least 1 above minimum; for example
            // -5 and 0 become 0 and 1, and 30 and 30 become 30 and 31.
            rangeMin = Mathf.Max(0f, rangeMin);
            rangeMax = Mathf.Max(rangeMin + 1f, rangeMax);

            return new Vector2(rangeMin, rangeMax);
        }

        /// <summary>
        /// Generate a randomized direction around the unit based on a few params. If rotationSpeed is set to 0, will return a vector pointed forward.
        /// </summary>
        /// <param name="unitOwnerPersistent">This is used to fetch a ID string to make sure different units rotate at a different angle.</param>
        /// <param name="time">Could be absolute combat time since there will be no wrapping past 1 revolution</param>
        /// <param name="rotationSpeed">Positive to rotate counter-clockwise, negative to rotate clockwise, 0 for no rotation.</param>
        public static Vector3 GetReactionDirection(PersistentEntity unitOwnerPersistent, float time, float rotationSpeed)
        {
            // Without an internal name, or with rotation speed roughly 0, the check direction is
            // plain world forward.
            if(unitOwnerPersistent == null || !unitOwnerPersistent.hasNameInternal || UtilityMath.RoughlyEqual(rotationSpeed, 0f))
            {
                return Vector3.forward;
            }

            string unitID = unitOwnerPersistent.nameInternal.s;
            // The offset is seeded from the hash of the lower-cased name, so within a run the same
            // name yields the same offset; it is cached on first use under the name as given.
            if(!angleOffsetByID.TryGetValue(unitID, out float angleOffset))
            {
                angleOffset = (float)(new System.Random(unitID.ToLowerInvariant().GetHashCode())).NextDouble();
                angleOffsetByID.Add(unitID, angleOffset);
            }

            // Offset plus the fractional part of time times speed, read as revolutions about the
            // vertical axis. Example: offset 0.25, time 3, speed 0.1 gives 0.25 + 0.3 = 0.55, a
            // yaw of 198 degrees. A negative speed gives a negative remainder and turns the other
            // way.
            float angleT = angleOffset + ((time * rotationSpeed) % 1f);
            Vector3 directionRotation = (Quaternion.Euler(0f, 360f * angleT, 0f) * Vector3.forward);
            return directionRotation;
        }

        /// <summary>
        /// Check if a certain unit is active in an enemy form or posture that would prompt a stop. Valid postures include stance and
        /// combat movement branches. Stance branches are used by default, but only as long as they are not idle (cause that would mean no stance is held yet).
        /// </summary>
        public static bool IsReactionTriggered(ActionEntity reaction, float currentTime, bool prediction, List<CombatEntity> unitEntities, out CombatEntity unitCombatTarget)
        {
            // The out target is null on every false return and is set only to the first candidate
            // that passes all checks.
            unitCombatTarget = null;

            if (reaction == null || reaction.isDestroyed || unitEntities == null || unitEntities.Count == 0)
            {
                return false;
            }
            
            // Only reactions carrying a dependency key, data and timing are evaluated; anything
            // else never triggers.
            if (!reaction.isReaction || !reaction.hasReactionDependencyKey || !reaction.hasReactionDependencyData || !reaction.hasReactionDependencyTiming)
            {
                return false;
            }
            
            // Do not return true once the stop has completed; that will happen for all remaining reactions that check or are past the stop timing
            if (reaction.CompletedAction || reaction.isDisposed)
            {
                return false;
            }

            // The reaction window runs from startTime to startTime plus duration; before it
            // nothing triggers, and after it only an exit-triggered reaction still reports true,
            // with no target set.
            float timeStop = (float)reaction.startTime.f;
            float timeDuration = (float)reaction.duration.f;
            float timeEnd = timeStop + timeDuration;
            
            if (currentTime < timeStop)
            {
                return false;
            }
            else if (currentTime > timeEnd)
            {
                // If enemy has run through the entire stop, consider it "stopped" for a few cases in realtime state and for all units in combatprojection state
                if (reaction.isReactionExitTriggered)
                {
                    return true;
                }
                // Past the final time of the action, no further checks are needed
                return false;
            }

            // Select the unit which would stop
            
            DataContainerAction actionData = reaction.dataLinkAction.data;
            int actionID = reaction.id.id;

            // The owning unit is the one watching for enemies; an inactive owner never triggers.
            CombatEntity unitCombatOwner = IDUtility.GetCombatEntity(reaction.actionOwner.combatID);
            PersistentEntity unitPersistentOwner = IDUtility.GetLinkedPersistentEntity(unitCombatOwner);
            if (!ScenarioUtility.IsUnitActive(unitPersistentOwner, unitCombatOwner))
            {
                // Probably going to be displaced, disabled or compromised somehow
                return false;
            }

            // Range is compared in squared distances; for example a range of (10, 40) accepts
            // squared distances from 100 to 1600 inclusive.
            Vector2 rangeMinMax = reaction.reactionDependencyRange.v;
            float rangeMin = rangeMinMax.x;
            float rangeMax = rangeMinMax.y;
            float rangeMinSqr = rangeMin * rangeMin;
            float rangeMaxSqr = rangeMax * rangeMax;

            // Owner and candidates use projected positions when predicting and live positions
            // otherwise, each shifted by its centre offset, so distance, angle and line of sight
            // all use the same points.
            string factionID = unitPersistentOwner.hasFaction ? unitPersistentOwner.faction.s : null;
            Vector3 positionCurrent = prediction ? unitCombatOwner.projectedPosition.v : unitCombatOwner.position.v;
            positionCurrent += UnitUtilities.GetCenterOffset(unitCombatOwner);

            bool hasChecks = reaction.hasReactionChecks;
            // Without reactionChecks there is no line of sight test, no angle limit and no
            // rotation, so only range, faction and activity matter.
            bool lineOfSightRequired = hasChecks && reaction.reactionChecks.lineOfSight;
            float angleRequired = hasChecks ? reaction.reactionChecks.angleThreshold : 0f;
            // Thresholds of 5 degrees or less count as no angle requirement.
            bool angleRequirementPresent = angleRequired > 5f;
            float speedForDirection = hasChecks ? reaction.reactionChecks.rotationSpeed : 0f;
            Vector3 angleCheckDirection = GetReactionDirection(unitPersistentOwner, currentTime, speedForDirection);

            // Rotation targets replace the spinning direction: the check direction turns from
            // angleFrom to angleTo relative to the owner's facing as time moves through the
            // window; halfway through with 0 to 90 gives 45 degrees.
            if (angleRequirementPresent && reaction.hasReactionRotationTargets)
            {
                float animT = Mathf.Clamp01((currentTime - reaction.startTime.f) / timeDuration);
                var rotationTargets = reaction.reactionRotationTargets;
                Quaternion animY = Quaternion.Euler(0f, Mathf.Lerp(rotationTargets.angleFrom, rotationTargets.angleTo, animT), 0f);
                Vector3 baseDirection = unitCombatOwner.rotation.q * Vector3.forward;
                angleCheckDirection = animY * baseDirection;
            }

            bool unitIsValid = false;

            // Find and possibly select other units for the purpose of stopping the unit which activated this stop

            foreach (var unitCombatTargetCandidateV in unitEntities)
            {
                var unitCombatTargetCandidate = unitCombatTargetCandidateV;
                // The owner is never its own target.
                if (unitCombatTargetCandidate == unitCombatOwner)
                {
                    continue;
                }

                Vector3 candidatePos = prediction ? unitCombatTargetCandidate.projectedPosition.v : unitCombatTargetCandidate.position.v;
                candidatePos = candidatePos + UnitUtilities.GetCenterOffset(unitCombatTargetCandidate);
                // Distance is measured on the offset after UtilityVector3.Flatten, squared, and
                // tested against the band limits inclusively.
                float dstSqr = UtilityVector3.Flatten(candidatePos - positionCurrent).sqrMagnitude;
                
                if (dstSqr < rangeMinSqr || dstSqr > rangeMaxSqr)
                {
                    continue;
                }

                PersistentEntity unitPersistentTargetCandidate = IDUtility.GetLinkedPersistentEntity(unitCombatTargetCandidate);
                var candidateFactionID = unitPersistentTargetCandidate.hasFaction ? unitPersistentTargetCandidate.faction.s : null;
                // Candidates sharing the owner's faction are skipped, including when both have no
                // faction and both IDs are null.
                if (candidateFactionID == factionID)
                {
                    continue;
                }

                if (!ScenarioUtility.IsUnitActive(unitPersistentTargetCandidate, unitCombatTargetCandidate))
                {
                    continue;
                }

                if (angleRequirementPresent)
                {
                    // The candidate must lie within half the threshold on either side of the check
                    // direction; a 90 degree threshold allows 45 degrees each way.
                    float diffToCheckDirAngle = Vector3.Angle(UtilityVector3.FlattenAndNormalize(candidatePos - positionCurrent), angleCheckDirection);
                    if(diffToCheckDirAngle > angleRequired * 0.5f)
                    {
                        continue;
                    }
                }

                // When line of sight is required, any hit on the environment mask between the two
                // centre points rejects the candidate.
                if (lineOfSightRequired && Physics.Linecast(positionCurrent, candidatePos, LayerMasks.environmentMask))
                {
                    continue;
                }

                // Hostility, faction, distance, and line of sight checks have passed, unit can be stopped

                unitIsValid = true;
                // Candidates are tried in list order and the first that passes wins, so the order
                // of unitEntities decides which target is reported.
                unitCombatTarget = unitCombatTargetCandidate;
                break;
            }

            return unitIsValid;
        }

        public static List<string> GetAvailableActions(this CombatEntity unitCombat, bool unitStateValidation = true, bool chargeValidation = false)
        {
            // Lazily creates the shared list, then clears it on every call so results from the
            // previous call never carry over.
            if(availableActions == null)
            {
                availableActions = new List<string>();
            }
            else
            {
                availableActions.Clear();
            }

            // Destroyed units, and units without a live persistent entity, always get an empty
            // list, even with state validation turned off.
            if (unitCombat == null || unitCombat.isDestroyed)
                return availableActions;

            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            if (unitPersistent == null || unitPersistent.isDestroyed)
                return availableActions;

            // State validation rejects retreated, hidden, non-functional or wrecked units, and
            // crewed units whose pilot is missing or ejected.
            if (unitStateValidation)
            {
                if (unitCombat.isRetreated || unitCombat.isHidden)
                    return availableActions;

                if (!unitPersistent.isFunctional || unitPersistent.isWrecked)
                    return availableActions;

                if (!unitCombat.isUnitUncrewed)
                {
                    PersistentEntity pilot = IDUtility.GetLinkedPilot(unitPersistent);
                    if (pilot == null || pilot.isEjected)
                        return availableActions;
                }
            }

            // Turning off state validation also skips IsAvailable's combat checks, giving a
            // broader scan of every action the unit's data and parts allow.
            bool fullRescan = !unitStateValidation;
            var dataList = DataMultiLinker<DataContainerAction>.GetDataList();
            // Parts are fetched once and reused by every IsAvailable call and part lookup in the
            // loop.
            var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);

            foreach (var data in dataList)
            {
                if (IsAvailable(data, unitPersistent, skipCombatChecks: fullRescan, parts: parts))
                {
                    // Charge validation drops only actions whose part has an act_charges stat
                    // rounding above 0 and a current count of 0 or less; a part without a charge
                    // count counts as 0.
                    if (chargeValidation)
                    {
                        if (data.dataEquipment != null && data.dataEquipment.partUsed)
                        {
                            var partEntity = EquipmentUtility.GetPartInUnit(unitPersistent, data.dataEquipment.partSocket, parts: parts);
                            if(partEntity != null)
                            {
                                int chargesInitial = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", partEntity));
                                if(chargesInitial > 0)
                                {
                                    int chargesCurrent = partEntity.hasChargeCount ? partEntity.chargeCount.i : 0;
                                    if(chargesCurrent <= 0)
                                    {
                                        // This action is added by conditions, but it's charged and the user has no more charges, so it should not be added
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    availableActions.Add(data.key);
                }
            }

            return availableActions;
        }

        /// <summary>
        /// Checks if an action, which is optionally possible for the entity, is not just possible but available to use at this time (e.g. passes count, requirement, cooldown and other checks).\n
        /// Use parts variation if the unit's parts need to be in a nonstandard state or if parts need to be provided from outside the persistent or combat container.\n
        /// Like where a character part is used in character panel functionality, or a character part exists as a card but isn't on persistent entity.
        /// </summary>
        public static bool IsAvailable(DataContainerAction data, PersistentEntity unitPersistent, bool skipCombatChecks = false, HashSet<EquipmentEntity> parts = null)
        {
            if (data == null || unitPersistent == null)
                return false;

            // Hidden actions are never available, whatever the unit state.
            if (data.dataUI.hidden)
                return false;
            
            string key = data.key;
            var contextPersistent = Contexts.sharedInstance.persistent;
            CombatEntity unitCombat = null;
            
            // Unit-level checks apply only in the combat game state with combat checks on;
            // otherwise no combat entity is required.
            bool unitCheckChecks = !skipCombatChecks && IDUtility.IsGameState("combat");
            if (unitCheckChecks)
            {
                unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
                if (unitCombat == null)
                    return false;

                // Movement actions are refused for units linked into a composite that are not its
                // root.
                if (data.dataMovement != null && unitCombat.hasUnitCompositeLink && !unitCombat.hasUnitCompositeRoot)
                {
                    return false;
                }

                if (data.dataCore.unitCheck != null)
                {
                    if (!ScenarioUtility.IsUnitMatchingCheck(unitPersistent, unitCombat, data.dataCore.unitCheck))
                    {
                        return false;
                    }
                }
            }

            if (!skipCombatChecks)
            {
                // The current scenario's blocklist forbids action keys by exact match.
                var scenario = ScenarioUtility.GetCurrentScenario(isReadOnly: false);
                if (scenario != null && scenario.coreProc.actionBlocklist != null && scenario.coreProc.actionBlocklist.Contains(key))
                {
                    return false;
                }
            }

            // The data check runs in every mode, including with combat checks skipped, and
            // receives the supplied parts set, which may be null.
            if (data.dataCore.check != null)
            {
                if (!data.dataCore.check.IsTriggered(unitPersistent, parts))
                {
                    return false;
                }
            }

            //Ultraheavy weapons in the right slot prevent using some actions
            //Hardcoded for simplicity for now
            bool requiresLightweightRightWeapon = false;

            // Example: a key containing melee requires the right-hand part not to be heavyweight;
            // a wrecked or empty right socket leaves the action available.
            foreach(string requiredKey in keysBlockedByUltraheavy)
            {
                if(key.Contains(requiredKey))
                {
                    requiresLightweightRightWeapon = true;
                    break;
                }
            }

            if(requiresLightweightRightWeapon)
            {
                var partEntity = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right", parts: parts);
                if(partEntity != null && !partEntity.isWrecked)
                {
                    if(EquipmentUtility.IsPartTaggedAs(partEntity, "type_heavyweight"))
                    {
                        return false;
                    }
                }
            }

            if (!skipCombatChecks)
            {
                if (data.dataFactionCheck != null)
                {
                    // A faction requirement needs the unit to have a faction exactly equal to
                    // requireFaction.
                    if (!unitPersistent.hasFaction || data.dataFactionCheck.requireFaction != unitPersistent.faction.s)
                    {
                        return false;
                    }
                }

                // Validation events provide a framework for deeper checks, but should be used more as a fallback.
                // There is still more performance overhead and less code-level traceability to the conditions doing the checks.

                if (unitCheckChecks)
                {
                    // Validation events and functions run only when a combat entity was fetched
                    // above; every listed entry must pass, and the first failure returns false.
                    if (data.dataCore.eventsOnValidation != null)
                    {
                        foreach (var item in data.dataCore.eventsOnValidation)
                        {
                            if (!InvokeCombatEventValidation(unitCombat, item))
                            {
                                return false;
                            }
                        }
                    }

                    if (data.dataCore.functionsOnValidation != null)
                    {
                        foreach (var item in data.dataCore.functionsOnValidation)
                        {
                            if (!item.IsValid(unitCombat))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Does everything that primary IsAvailable does and additionally checks if an action is available at a specific time needed to place an action in the timeline around that area.
        /// </summary>
        public static bool IsAvailableAtTime(DataContainerAction data, CombatEntity combatEntity, float startTime, float endTime)
        {
            // Full availability is checked first with combat checks on, then the requested span
            // against existing actions of the unit.
            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(combatEntity);

            if (!IsAvailable(data, unitPersistent))
            {
                return false;
            }

            var entitiesOnUnit = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(combatEntity.id.id);
            foreach (var item in entitiesOnUnit)
            {
                // Only actions on both tracks block placement. An existing action at 2 with
                // duration 3 occupies [2, 5): a start of 4 or an end of 2 is refused, while a
                // start or end of exactly 5 is allowed.
                if(item.isOnPrimaryTrack && item.isOnSecondaryTrack)
                {
                    if (startTime >= item.startTime.f && startTime < item.startTime.f + item.duration.f)
                    {
                        return false;
                    }

                    if (endTime >= item.startTime.f && endTime < item.startTime.f + item.duration.f)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static float GetPaintedActionDuration(string actionKey, PersistentEntity unitPersistent = null, EquipmentEntity part = null)
        {
            // Missing data for the key falls through to the overload below, which returns 1.
            DataContainerAction actionData = DataMultiLinker<DataContainerAction>.GetEntry(actionKey, false);
            return GetPaintedActionDuration(actionData, unitPersistent, part);
        }

        public static float GetPaintedActionDuration(DataContainerAction actionData, PersistentEntity unitPersistent = null, EquipmentEntity part = null)
        {
            if(actionData == null || actionData.dataCore == null)
            {
                return 1f;
            }

            var dataBlock = actionData.dataCore;

            // Duration stays 1 for the Default type, for any other unlisted type, and when the
            // Equipment or UnitStat source is unavailable.
            float duration = 1f;

            if (dataBlock.durationType == DurationType.Default)
            {
                duration = 1f;
            }
            else if (dataBlock.durationType == DurationType.Data)
            {
                // Data durations are returned as stored, with no lower bound here;
                // InstantiateAction replaces values of 0 or less with 1.
                duration = dataBlock.duration;
            }
            else if (dataBlock.durationType == DurationType.Equipment)
            {
                var inputContext = Contexts.sharedInstance.input;
                // Without an explicit part, the equipment currently selected in input is used.
                if (part == null && inputContext.hasEquipmentSelection)
                {
                    part = IDUtility.GetEquipmentEntity(inputContext.equipmentSelection.id);
                }

                if (part != null)
                {
                    duration = DataHelperStats.GetEquipmentActionDuration(part);
                }
            }
            else if (dataBlock.durationType == DurationType.UnitStat)
            {
                if (!string.IsNullOrEmpty(dataBlock.durationUnitStat))
                {
                    // Without an explicit unit the selected persistent entity is used, and a stat
                    // of 0 or less becomes 1.
                    if (unitPersistent == null)
                    {
                        unitPersistent = IDUtility.GetSelectedPersistentEntity();
                    }

                    if (unitPersistent != null)
                    {
                        duration = DataHelperStats.GetCachedStatForUnit(dataBlock.durationUnitStat, unitPersistent);

                        if (duration <= 0f)
                        {
                            duration = 1f;
                        }
                    }
                }
            }

            return duration;
        }

        public static bool IsValid(ActionEntity actionEntity, bool checkDualLinks = true)
        {
            if (actionEntity == null)
            {
                return false;
            }

            // Actions missing a key, core data or an owner are invalid before any other check.
            if (!actionEntity.hasDataKeyAction || !actionEntity.hasDataLinkActionCore)
            {
                return false;
            }

            if (!actionEntity.hasActionOwner)
            {
                return false;
            }

            if (actionEntity.isLocked)
            {
                return true;
            }

            // Unlocked actions need a live owner, a functional unwrecked unit, a present and
            // active pilot for crewed units, and must still pass IsAvailable.
            var unitEntity = IDUtility.GetCombatEntity(actionEntity.actionOwner.combatID);
            if (unitEntity == null)
            {
                return false;
            }
            
            var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitEntity);

            if (unitPersistent == null || !unitPersistent.isFunctional || unitPersistent.isWrecked)
            {
                return false;
            }

            if (!unitEntity.isUnitUncrewed)
            {
                PersistentEntity pilot = IDUtility.GetLinkedPilot(unitPersistent);
                if (pilot == null || pilot.isEjected || pilot.isKnockedOut || pilot.isDeceased)
                {
                    return false;
                }
            }

            if (!IsAvailable(DataMultiLinker<DataContainerAction>.GetEntry(actionEntity.dataKeyAction.s, true), unitPersistent))
            {
                return false;
            }

            return true;
        }

        public static bool IsAvailable(string actionKey, PersistentEntity entity, bool skipCombatChecks = false)
        {
            // Unknown keys are unavailable; this overload leaves the parts set null.
            var actionData = DataMultiLinker<DataContainerAction>.GetEntry(actionKey, true);
            if(actionData == null)
            {
                return false;
            }

            return IsAvailable(actionData, entity, skipCombatChecks);
        }

        public static bool IsAvailable(string actionKey, CombatEntity entity)
        {
            // Resolves the persistent unit and runs with combat checks on.
            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(entity);
            return IsAvailable(actionKey, unitPersistent);
        }

        [Obsolete("Should be replaced with direct calls to DataMultiLinkerAction.GetEntry")]
        public static DataContainerAction GetActionData(string actionName)
        {
            return DataMultiLinker<DataContainerAction>.GetEntry(actionName, true);
        }

        public static void InvokeEventsOnStart(CombatEntity unitCombat, ActionEntity actionEntity)
        {
            if (unitCombat == null)
                return;

            if (!actionEntity.hasDataLinkActionCore)
                return;

            if (actionEntity.dataLinkActionCore.data.eventsOnStart == null)
                return;

            // Each key in eventsOnStart is dispatched to the registry with this unit and action;
            // the end and dispose helpers below follow the same pattern for their own lists.
            foreach (string item in actionEntity.dataLinkActionCore.data.eventsOnStart)
            {
                InvokeCombatEvent(unitCombat, actionEntity, item);
            }
        }

        public static void InvokeVisualsOnStart(CombatEntity unitCombat, ActionEntity actionEntity)
        {
            if (unitCombat == null)
                return;

            if (!actionEntity.hasDataLinkAction || actionEntity.dataLinkAction.data == null)
                return;

            var visualsData = actionEntity.dataLinkAction.data.dataVisualsOnStart;
            if (visualsData == null)
                return;

            // Reaction lights need a combat view; when one exists the view pings and the replay
            // helper records the light reaction.
            if (visualsData.reactionLightsUsed)
            {
                if(unitCombat.hasCombatView && unitCombat.combatView.view != null)
                {
                    unitCombat.combatView.view.OnReactionPing();
                    CombatReplayHelper.OnUnitLightReaction(unitCombat);
                }
            }

            // The effect spawns at the unit's position, facing its forward direction, whether or
            // not the light branch ran.
            if(!string.IsNullOrEmpty(visualsData.fxKey))
            {
                Vector3 positionAction = unitCombat.position.v;
                Vector3 forwardAction = unitCombat.rotation.q * Vector3.forward;
                AssetPoolUtility.ActivateInstance(visualsData.fxKey, positionAction, forwardAction, null, true);
            }
        }

        public static void InvokeEventsOnEnd(CombatEntity unitCombat, ActionEntity actionEntity)
        {
            if (unitCombat == null)
                return;

            if (!actionEntity.hasDataLinkActionCore)
                return;

            if (actionEntity.dataLinkActionCore.data.eventsOnEnd == null)
                return;

            foreach (string item in actionEntity.dataLinkActionCore.data.eventsOnEnd)
            {
                InvokeCombatEvent(unitCombat, actionEntity, item);
            }
        }

        public static void InvokeEventsOnDispose(CombatEntity unitCombat, ActionEntity actionEntity)
        {
            if (unitCombat == null)
                return;

            if (!actionEntity.hasDataLinkActionCore)
                return;

            if (actionEntity.dataLinkActionCore.data.eventsOnDispose == null)
                return;

            foreach (string item in actionEntity.dataLinkActionCore.data.eventsOnDispose)
            {
                InvokeCombatEvent(unitCombat, actionEntity, item);
            }
        }

        public static void InvokeEventsOnModification(CombatEntity unitCombat, ActionEntity actionEntity)
        {
            if (unitCombat == null)
                return;

            if (actionEntity.hasDataLinkActionCore)
            {
                List<string> eventsModified = actionEntity.dataLinkActionCore.data.eventsOnModification;
            }
        }
    }
}
