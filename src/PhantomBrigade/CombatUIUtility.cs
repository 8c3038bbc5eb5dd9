/*
 * Static helpers for the combat UI, working on shared Entitas contexts (combat, input, persistent,
 * action) reached through Contexts.sharedInstance. They switch between planning and execution
 * views, close the combat UI, answer unit questions (friendly, selectable, player-controllable),
 * move the camera, and cycle unit selection. The central flow is time placement of a painted
 * action: AttemptToFinishTimePlacement clamps the target time to the current turn, checks it
 * against the unit's existing actions with IsIntervalOverlapped, and shifts it past any one
 * overlap. It then moves the UI to targeting, or creates the action directly. The shared scratch
 * lists and cached unit group persist between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PhantomBrigade;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Combat;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Sirenix.OdinInspector;
using Rewired;
using PhantomBrigade.Input;
using PhantomBrigade.Game.Systems;

namespace PhantomBrigade
{
    public static class CombatUIUtility
    {
        public const int overlapLimit = 4;
        
        /// <summary>
        /// Reused buffer that GetEntities fills when iterating the unit group, so UnsetPaintedFlags
        /// does not allocate a new array on each call.
        /// </summary>
        private static List<CombatEntity> combatEntityBuffer = new List<CombatEntity>();
        /// <summary>
        /// Scratch list of the active units that SelectNextUnit can pick; it is cleared at the
        /// start of each pick, so its contents only hold for one call.
        /// </summary>
        private static List<CombatEntity> unitsFiltered = new List<CombatEntity>();
        
        /// <summary>
        /// Created on first use by GetUnitGroup and kept for later calls; an Entitas group stays
        /// live and tracks matching entities as they are added or removed.
        /// </summary>
        private static IGroup<CombatEntity> unitGroup;
        
        /// <summary>
        /// Called when execution ends and planning starts again: it tells each planning view,
        /// marker and overlay helper, then the transition view receives the current simulation time
        /// and turn.
        /// </summary>
        public static void SwitchToPlanningMode()
        {
            var combatContext = Contexts.sharedInstance.combat;

            var currentTurn = combatContext.currentTurn.i;
            var simTime = combatContext.simulationTime.f;

            // The outline target is only set from turn 1 onward, so turn 0 leaves the outline as
            // it is.
            if (currentTurn > 0)
            {
                PostprocessingHelper.SetOutlineTarget(1f, true);
            }
            
            CIHelperVectorLines.OnExecutionEnd();
            CIHelperWorldMarkers.SetPlanningMarkersVisible(true);

            WorldUICombat.SetPlanningUIActive(true);
            CIViewCombatTimeline.ins.OnExecutionEnd();
            CIViewCombatAction.ins.RefreshSelectedUnitActions();
            CIHelperOverlays.OnSimulationEnd();
            CIViewCombatTransition.ins.OnTurnChanged(simTime, currentTurn);
        }

        /// <summary>
        /// Exits every principal combat view first, then clears the combat controller and the
        /// world-space combat UI, so no view is left open over a deactivated world UI.
        /// </summary>
        public static void ClosePrincipalUI()
        {
            CIViewCombatExecution.ins.TryExit();
            CIViewCombatTimeline.ins.TryExit();
            CIViewCombatMarkerTargeting.ins.TryExit();
            CIViewCombatModeOverlay.ins.TryExit();
            CIViewCombatMode.ins.TryExit();
            CIViewBaseCustomizationInfo.ins.TryExit();
            CIViewCombatCompositeStatus.ins.TryExit();
            CIViewCombatScenarioStatus.ins.TryExit();
            CIViewCombatTimeControl.ins.TryExit();
            CIViewCombatEventLog.ins.TryExit();
            CIViewCombatComms.ins.TryExit();
            CIViewCombatTransition.ins.TryExit();
            CIViewInternalCombatSpawn.ins.TryExit();
            CIViewInternalCombatTools.ins.TryExit();
            CIViewInternalCombatUnit.ins.TryExit();
            CIViewOverlayButtons.ins.TryExit();

            CIControllerCombat.ClearEverything();
            WorldUICombat.SetActive(false);
            WorldUICombat.OnStateLocationCleanup();
            WorldUICombat.OnRangeCleanup();
            // The conditional hint is found by its key in the instances collection, not through a
            // single instance like the other views.
            CIViewTutorialHint.instances["HintConditional"].TryExit();
        }

        /// <summary>
        /// Builds the group lazily because the combat context may not be ready at static
        /// initialisation; it matches entities with UnitTag that are not Destroyed.
        /// </summary>
        private static IGroup<CombatEntity> GetUnitGroup()
        {
            var combatContext = Contexts.sharedInstance.combat;

            if (unitGroup == null)
            {
                unitGroup = combatContext.GetGroup(CombatMatcher
                    .AllOf(CombatMatcher.UnitTag)
                    .NoneOf(CombatMatcher.Destroyed));
            }

            return unitGroup;
        }

        /// <summary>
        /// Clears isPainted on every live unit in the group; destroyed units are outside the group
        /// and keep their flag.
        /// </summary>
        public static void UnsetPaintedFlags()
        {
            var units = GetUnitGroup();
            foreach (var unit in units.GetEntities(combatEntityBuffer))
            {
                unit.isPainted = false;
            }
        }
        
        /// <summary>
        /// Gives absolute integrity and barrier values for a damageable part by scaling the stored
        /// 0–1 fractions by cached stats, e.g. integrityNormalized 0.5 with an "hp" stat of 200
        /// gives valueIntegrity 100 and limitIntegrity 200. Every out value starts at zero, so a
        /// false result, or a part with no barrier, reports zeros.
        /// </summary>
        public static bool CheckAndFillState(EquipmentEntity partPersistent, out float valueIntegrity, out float limitIntegrity, out float valueBarrier, out float limitBarrier)
        {
            valueIntegrity = 0f;
            limitIntegrity = 0f;
            valueBarrier = 0f;
            limitBarrier = 0f;
            // A part must have integrity, be intact and carry the "type_damageable" tag; otherwise
            // the caller gets false and all zeros.
            if (partPersistent == null || partPersistent.hasIntegrityNormalized == false || partPersistent.isDestroyed)
                return false;
            if (!EquipmentUtility.IsPartTaggedAs(partPersistent, "type_damageable"))
                return false;

            if (partPersistent.hasBarrierNormalized)
            {
                limitBarrier = DataHelperStats.GetCachedStatForPart("barrier", partPersistent);
                valueBarrier = partPersistent.barrierNormalized.f * limitBarrier;
            }

            if (partPersistent.hasIntegrityNormalized)
            {
                limitIntegrity = DataHelperStats.GetCachedStatForPart("hp", partPersistent);
                valueIntegrity = partPersistent.integrityNormalized.f * limitIntegrity;
            }
            
            return true;
        }

        /// <summary>
        /// Returns true only while combat is in progress, the input context has a UI mode, and the
        /// player is in an interactive phase; AI planning, the End mode and any running simulation
        /// all count as unsafe.
        /// </summary>
        public static bool IsCombatUISafe()
        {
            // Make sure input and combat context data is loaded
            
            if (Contexts.sharedInstance.persistent.isCombatInProgress == false ||
                Contexts.sharedInstance.input.hasCombatUIMode == false)
                return false;

            var currentMode = Contexts.sharedInstance.input.combatUIMode.e;
            var combatDone =
                currentMode == CombatUIModes.AI_Planning ||
                currentMode == CombatUIModes.End ||
                Contexts.sharedInstance.combat.Simulating;
            return combatDone == false;
        }

        /// <summary>
        /// A target is valid when both units exist, differ by combat ID, each links to a persistent
        /// entity, and their faction strings differ; two units of the same faction are never valid
        /// targets.
        /// </summary>
        public static bool IsUnitValidTarget(CombatEntity sourceUnit, CombatEntity targetUnit)
        {
            if (sourceUnit == null || targetUnit == null || sourceUnit.id.id == targetUnit.id.id)
                return false;
            
            var sourcePersistent = IDUtility.GetLinkedPersistentEntity(sourceUnit);
            var targetPersistent = IDUtility.GetLinkedPersistentEntity(targetUnit);

            if (sourcePersistent == null || targetPersistent == null)
                return false;

            var validTarget = !string.Equals(sourcePersistent.faction.s, targetPersistent.faction.s);
            return validTarget;
        }

        /// <summary>
        /// Extension method with two gates. Crewed units need a linked pilot who is neither
        /// deceased nor knocked out; uncrewed units skip that check. After that,
        /// isPlayerControllable wins, and an AI-controlled unit is controllable only when the AI
        /// data setting allowAIControlByPlayer is on.
        /// </summary>
        public static bool IsUnitPlayerControllable(this CombatEntity unit)
        {
            if (unit == null)
                return false;

            var unitPersistentEntity = IDUtility.GetLinkedPersistentEntity(unit);
            if (unitPersistentEntity == null)
                return false;

            if (!unit.isUnitUncrewed)
            {
                var pilotPersistentEntity = IDUtility.GetLinkedPilot(unitPersistentEntity);
                if (pilotPersistentEntity == null || pilotPersistentEntity.isDeceased || pilotPersistentEntity.isKnockedOut)
                    return false;                
            }
            
            if (unit.isPlayerControllable)
            {
                return true;
            }
            else if (unit.isAIControllable)
            {
                return DataShortcuts.ai.allowAIControlByPlayer;
            }

            return false;
        }

        /// <summary>
        /// Every faction other than exactly "Invaders" counts as friendly, including null and empty
        /// strings; the comparison is ordinal and case-sensitive.
        /// </summary>
        public static bool IsFactionFriendly(string faction)
        {
            return !string.Equals("Invaders", faction);
        }

        /// <summary>
        /// The isOwnerAllied flag on the combat entity decides first. Without it, the answer falls
        /// back to the persistent entity, and a missing entity or missing faction is treated as
        /// friendly.
        /// </summary>
        public static bool IsUnitFriendly(CombatEntity unitCombat)
        {
            if (unitCombat != null && unitCombat.isOwnerAllied)
                return unitCombat.isOwnerAllied;

            var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            return unitPersistent == null || !unitPersistent.hasFaction || IsFactionFriendly(unitPersistent.faction.s);
        }

        public static bool IsUnitFriendly(PersistentEntity unitPersistent)
        {
            return unitPersistent == null || !unitPersistent.hasFaction || IsFactionFriendly(unitPersistent.faction.s);
        }

        /// <summary>
        /// Assumes unitCombat is not null, since its ID is read whenever a unit is selected.
        /// </summary>
        public static bool IsUnitSelected(CombatEntity unitCombat)
        {
            return Contexts.sharedInstance.combat.hasUnitSelected && Contexts.sharedInstance.combat.unitSelected.id == unitCombat.id.id;
        }

        public static bool IsUnitSelected(int combatID)
        {
            return Contexts.sharedInstance.combat.hasUnitSelected && Contexts.sharedInstance.combat.unitSelected.id == combatID;
        }

        /// <summary>
        /// Uses the same combat-in-progress and UI-mode guard as the camera and selection methods,
        /// then hands off to MoveCameraToUnit with the selected unit's ID.
        /// </summary>
        public static void MoveCameraToSelectedUnit()
        {
            if (Contexts.sharedInstance.persistent.isCombatInProgress == false ||
                Contexts.sharedInstance.input.hasCombatUIMode == false)
                return;

            var combatEntity = IDUtility.GetSelectedCombatEntity();
            if (combatEntity == null)
                return;

            MoveCameraToUnit(combatEntity.id.id);
        }

        /// <summary>
        /// During simulation the camera goes to the unit's live position. In planning it goes to
        /// the projected position, where the unit will be at the planned time, and returns without
        /// moving when no projection exists. The camera target is cleared after moving so it does
        /// not keep following an earlier target.
        /// </summary>
        public static void MoveCameraToUnit(int unitCombatID)
        {
            if (Contexts.sharedInstance.persistent.isCombatInProgress == false ||
                Contexts.sharedInstance.input.hasCombatUIMode == false)
                return;

            var combatEntity = IDUtility.GetCombatEntity(unitCombatID);
            if (combatEntity == null)
                return;

            if (Contexts.sharedInstance.combat.Simulating)
            {
                GameCameraSystem.MoveToLocation(combatEntity.position.v, true);
            }
            else
            {
                if (!combatEntity.hasProjectedPosition)
                    return;
                GameCameraSystem.MoveToLocation(combatEntity.projectedPosition.v, false);
            }

            GameCameraSystem.ClearTarget();
        }

        /// <summary>
        /// Cycles selection to the next active unit in the order from CIViewCombatMode.
        /// Unit_Selection and Replay modes always allow it; any other mode allows it only while
        /// simulating. It also needs the unit-selection feature to be unlocked.
        /// </summary>
        public static void SelectNextUnit()
        {
            if (Contexts.sharedInstance.persistent.isCombatInProgress == false ||
                Contexts.sharedInstance.input.hasCombatUIMode == false)
                return;

            var combatContext = Contexts.sharedInstance.combat;
            var uiMode = Contexts.sharedInstance.input.combatUIMode.e;
            
            switch(uiMode)
            {
                case CombatUIModes.Unit_Selection:
                    break;
                case CombatUIModes.Replay:
                    break;
                default:
                {   
                    if (!combatContext.Simulating)
                        return;
                    break;
                }
            }

            if (!OverworldUtility.IsFeatureUnlocked("feature_combat_unit_selection"))
                return;
            
            var combatEntity = IDUtility.GetSelectedCombatEntity();
            // Whether the current selection is an active unit; if it is not, cycling restarts from
            // the first active unit.
            var activeSelected = ScenarioUtility.IsUnitActive(IDUtility.GetLinkedPersistentEntity(combatEntity), combatEntity);
            
            var unitIndex = -1;

            var unitsSorted = CIViewCombatMode.ins.GetUnitSortedList();
            
            var count = unitsSorted.Count;
            if (count == 0)
            {
                Debug.LogWarning("No units on the field, nothing to select");
                return;
            }
            
            unitsFiltered.Clear();

            // Keeps only active units, in their sorted order, with their combat entities, so
            // indices below refer to unitsFiltered and not to unitsSorted.
            for (var i = 0; i < count; i++)
            {
                var unitPersistent = unitsSorted[i];
                var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);

                if (ScenarioUtility.IsUnitActive(unitPersistent, unitCombat))
                {
                    unitsFiltered.Add(unitCombat);
                }
            }
            
            var countFiltered = unitsFiltered.Count;
            if (countFiltered == 0)
            {
                Debug.LogWarning("No active units on the field, nothing to select");
                return;
            }

            // Finds the current unit and moves one step forward with wrap-around: with 3 active
            // units and the selection at index 2, the index becomes 3, equals the count, and
            // resets to 0.
            if (activeSelected)
            {
                for (var i = 0; i < countFiltered; i++)
                {
                    var unit = unitsFiltered[i];
                    if (combatEntity == unit)
                    {
                        unitIndex = i;
                        break;
                    }
                }
                
                if (unitIndex != -1)
                {
                    unitIndex += 1;
                    if (unitIndex == countFiltered)
                    {
                        unitIndex = 0;
                    }
                }
            }
            
            // Falls back to the first active unit when the selection was inactive or missing from
            // the filtered list.
            if (unitIndex == -1)
            {
                unitIndex = 0;
            }

            combatEntity = unitsFiltered[unitIndex];
            Contexts.sharedInstance.combat.ReplaceUnitSelected(combatEntity.id.id);
            Debug.Log($"Selected next unit ({unitIndex}/{countFiltered}): {IDUtility.ToLog(combatEntity)}");
            
            // The camera target depends on the phase: the live position while simulating, the view
            // transform's position in replay, and the projected position in planning.
            if (combatContext.Simulating)
            {
                GameCameraSystem.MoveToLocation(combatEntity.position.v, true);
            }
            else
            {
                if (uiMode == CombatUIModes.Replay)
                {
                    GameCameraSystem.MoveToLocation(combatEntity.combatView.view.transform.position, false);
                    // Selecting a unit during replay pauses playback and redraws the time-control
                    // status so the UI shows the pause.
                    if (CombatReplayHelper.playbackActive)
                    {
                        CombatReplayHelper.playbackActive = false;
                        CIViewCombatTimeControl.ins.RedrawStatusForReplay();
                    }
                }
                else
                {
                    GameCameraSystem.MoveToLocation(combatEntity.projectedPosition.v, false);
                }
            }           

            GameCameraSystem.ClearTarget();
        }
        /// <summary>
        /// Comparison for sorting action keys. Keys with no data entry sort before keys with data,
        /// and two missing keys are equal. Otherwise the lower dataUI.sortingPriority comes first,
        /// and equal priorities fall back to comparing the action keys as strings.
        /// </summary>
        public static int CompareActionsForSorting(string actionKey1, string actionKey2)
        {
            var dataAction1 = DataMultiLinker<DataContainerAction>.GetEntry(actionKey1, true);
            var dataAction1Null = dataAction1 == null;

            var dataAction2 = DataMultiLinker<DataContainerAction>.GetEntry(actionKey2, true);
            var dataAction2Null = dataAction2 == null;

            if (dataAction1Null)
            {
                if (dataAction2Null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (dataAction2Null)
                    return 1;
            }

            var compareResult = dataAction1.dataUI.sortingPriority.CompareTo(dataAction2.dataUI.sortingPriority);

            if (compareResult != 0)
                return compareResult;

            return dataAction1.key.CompareTo(dataAction2.key);
        }
        
        /// <summary>
        /// Confirms the painted time for the selected action. It returns true when the UI moves on
        /// to targeting, and for timing actions it returns the doubleAddFromZero flag from the
        /// action it creates. It returns false when the mode is wrong, data is missing, or an
        /// overlap cannot be resolved by one shift.
        /// </summary>
        public static bool AttemptToFinishTimePlacement()
        {
            var inputContext = Contexts.sharedInstance.input;
            if (inputContext.combatUIMode.e != CombatUIModes.Time_Placement)
                return false;
            
            var combatContext = Contexts.sharedInstance.combat;

            if (!combatContext.hasUnitSelected)
                return false;

            int combatID = combatContext.unitSelected.id;
            var combat = IDUtility.GetCombatEntity(combatID);
            var persistent = IDUtility.GetLinkedPersistentEntity(combat);
            
            if (combat == null || persistent == null || !inputContext.hasSelectedAction) return false;
            var dataAction = DataMultiLinker<DataContainerAction>.GetEntry(inputContext.selectedAction.lookupKey, true);
            if (dataAction == null) return false;
            
            // Turn bounds in simulation time: with turnLength 5 and turn 2, the turn runs from 10
            // to 15.
            var turnLength = Contexts.sharedInstance.combat.turnLength.i;
            var turn = Contexts.sharedInstance.combat.currentTurn.i;
            var turnStartTime = turnLength * turn;
            var turnEndTime = turnStartTime + turnLength;

            var time = Contexts.sharedInstance.combat.predictionTimeTarget.f;
            var timeDuration = GetPaintedTimePlacementDuration();

            bool shifted = false;
            // Keeps the target within the allowed placement window of the turn, from turnStartTime
            // to turnStartTime plus maxActionTimePlacement, and writes the clamped value back
            // before the overlap check.
            time = Mathf.Clamp(time, turnStartTime, turnStartTime + DataShortcuts.sim.maxActionTimePlacement);
            combatContext.ReplacePredictionTimeTarget(time);
            // The overlap check runs on the clamped time, where the action would be placed.
            bool intersect = IsIntervalOverlapped(combatID, dataAction, time, timeDuration, out int actionIDIntersected);

            // Tries a single shift past the first overlapping action. Example: a placement at 11
            // with duration 2 against an action starting at 12 moves back to 10; against an action
            // from 10 to 11.5 it moves forward to 11.5. The shifted time is clamped again and
            // re-checked, and it is kept only when nothing else overlaps and it stays inside the
            // turn.
            if (intersect)
            {
                var actionIntersected = IDUtility.GetActionEntity(actionIDIntersected);
                if (actionIntersected != null)
                {
                    var timeActionIntersected = actionIntersected.startTime.f;
                    var timeActionIntersectedDuration = actionIntersected.duration.f;
                    var timeOriginal = time;
                    
                    if (timeActionIntersected > time)
                        time = timeActionIntersected - timeDuration;
                    else
                        time = timeActionIntersected + timeActionIntersectedDuration;
                    
                    time = Mathf.Clamp(time, turnStartTime, turnStartTime + DataShortcuts.sim.maxActionTimePlacement);

                    var intersect2 = IsIntervalOverlapped(combatID, dataAction, time, timeDuration, out int _);
                    if (intersect2)
                    {
                        Debug.Log($"Failed to create action {dataAction.key} with overlap, any shift hits another overlap");
                    }
                    else if (time < turnStartTime)
                    {
                        Debug.Log($"Failed to create action {dataAction.key} with overlap, shift pushes it to earlier than turn start time");
                    }
                    else if (time >= turnEndTime)
                    {
                        Debug.Log($"Failed to create action {dataAction.key} with overlap, shift pushes it to later than turn end time");
                    }
                    else
                    {
                        Debug.Log($"Creating action {dataAction.key} | Shift required due to overlap with {actionIntersected.id.id} ({timeActionIntersected} - {timeActionIntersected + timeActionIntersectedDuration}), " +
                            $"time shifted from {timeOriginal} - {timeOriginal + timeDuration} to {time} - {time + timeDuration}");
                        shifted = true;
                        combatContext.ReplacePredictionTimeTarget(time);
                    }
                }
            }
            
            // Continues only when there was no overlap or a shift succeeded; a failed shift ends
            // with false, and the UI stays in Time_Placement.
            if (!intersect || shifted)
            {
                // Targeting actions do not create an entity here. They switch to location
                // targeting when the weapon in the action's socket is tagged
                // "type_target_environment", and to unit targeting otherwise.
                if (dataAction.dataCore.paintingType == PaintingType.Targeting)
                {
                    bool targetEnvironment = false;

                    if (dataAction.dataEquipment != null)
                    {
                        var weapon = EquipmentUtility.GetPartInUnit(persistent, dataAction.dataEquipment.partSocket, false);
                        if (weapon != null && EquipmentUtility.IsPartTaggedAs(weapon, "type_target_environment"))
                        {
                            targetEnvironment = true;
                        }
                    }
                    
                    var mode = targetEnvironment ? CombatUIModes.Targeting_Locations : CombatUIModes.Targeting_Units;

                    inputContext.ReplaceCombatUIMode(mode);
                    AudioUtility.CreateAudioEvent("ui_unit_action_confirmed");

                    // Debug-only: refreshes cached stats for parts that have a primary activation
                    // subsystem, and redraws the customization info if it shows that part.
                    if (DataShortcuts.debug.debugWeapons)
                    {
                        var subsystems = EquipmentUtility.GetPartsInUnit(persistent);
                        bool displayed = CIViewBaseCustomizationInfo.ins.IsEntered();
                        foreach (var subsystem in subsystems)
                        {
                            if (subsystem != null && subsystem.hasPrimaryActivationSubsystem)
                            {
                                DataHelperStats.RefreshStatCacheForPart(subsystem);
                                if (displayed)
                                    CIViewBaseCustomizationInfo.ins.OnPartRefreshIfDisplayedLast(subsystem.id.id);
                            }
                        }
                    }

                    WorldUICombat.OnRangeEnd();
                    
                    return true;
                }
                else if (dataAction.dataCore.paintingType == PaintingType.Timing || dataAction.dataCore.paintingType == PaintingType.DualTiming)
                {
                    inputContext.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
                    AudioUtility.CreateAudioEvent("ui_unit_action_confirmed");

                    if (!combatContext.hasPredictionTime)
                        return false;

                    var selectedCombatEntity = IDUtility.GetSelectedCombatEntity();
                    if (selectedCombatEntity == null)
                        return false;
        
                    bool doubleAddFromZero;
                    var actionEntity = DataHelperAction.InstantiateSelectedActionEntity(selectedCombatEntity, time, out doubleAddFromZero);

                    CIViewCombatTimeline.ins.OnPaintedActionRemoval();
                    CIHelperVectorLines.OnProjectedTimeChange(time, true);
                    WorldUICombat.OnRangeEnd();
                    
                    // A double-track action created from zero trims the unit's positional actions
                    // that come after its start time.
                    if (doubleAddFromZero && dataAction.dataCore.trackType == TrackType.Double)
                    {
                        Debug.Log($"Trimming all actions for doubled action");
                        ActionUtility.TrimPositionalActionsFromTime(selectedCombatEntity, actionEntity.startTime.f);
                    }

                    return doubleAddFromZero;
                }
            }
            
            return false;
        }
        /// <summary>
        /// Leaves time placement without creating an action: it ends the range display, removes the
        /// painted action from the timeline, redraws vector lines at the current prediction time
        /// and returns to Unit_Selection. It does nothing outside Time_Placement.
        /// </summary>
        public static void CancelTimePlacement()
        {
            var inputContext = Contexts.sharedInstance.input;
            if (inputContext.combatUIMode.e != CombatUIModes.Time_Placement)
                return;
            
            WorldUICombat.OnRangeEnd();
            
            CIViewCombatTimeline.ins.OnPaintedActionRemoval();
            CIHelperVectorLines.OnProjectedTimeChange(Contexts.sharedInstance.combat.predictionTime.f);
            inputContext.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
        }
        
        /// <summary>
        /// Checks whether [startTime, startTime + duration] overlaps one of the owner's actions and
        /// reports the first hit in actionIDIntersected. With skipSecondaryTrack true, only a
        /// Secondary-track action is checked, and only against secondary-track entries. When
        /// skipSecondaryTrack is true and the action is not Secondary, the method returns false
        /// without checking anything.
        /// </summary>
        public static bool IsIntervalOverlapped(int ownerID, DataContainerAction actionData, float startTime, float duration, out int actionIDIntersected, int actionIDExcepted = IDUtility.invalidID, bool skipSecondaryTrack = true) 
        {
            actionIDIntersected = IDUtility.invalidID;

            if (skipSecondaryTrack && actionData.dataCore.trackType != TrackType.Secondary)
            {
                return false;
            }

            bool intersectAction = false;
            // An actionIDExcepted other than invalidID lets callers leave out an action, such as
            // the one being moved, from the comparison.
            bool intersectCheckInput = actionIDExcepted != IDUtility.invalidID;

            var sourceEntity = IDUtility.GetCombatEntity(ownerID);
            if (sourceEntity != null)
            {
                var finishTime = startTime + duration;
                var entities = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(sourceEntity.id.id);
                
                foreach (var actionEntity in entities)
                {
                    if (actionEntity.hasStartTime && actionEntity.hasDuration)
                    {
                        if (skipSecondaryTrack && !actionEntity.isOnSecondaryTrack)                        
                        {
                            continue;
                        }

                        if (intersectCheckInput && actionEntity.id.id == actionIDExcepted)
                        {
                            continue;
                        }
                        
                        var intervalStart = actionEntity.startTime.f;
                        var intervalDuration = actionEntity.duration.f;
                        var intervalFinish = intervalStart + intervalDuration;

                        bool intersectInterval = false;
                        
                        // Three tests cover an existing start inside the new interval, an existing
                        // end inside it, and the existing interval enclosing the new one. Touching
                        // endpoints do not count: an existing 2–4 against a new 4–5 does not
                        // overlap, while identical intervals do.
                        if ((intervalStart > startTime && intervalStart < finishTime))
                            intersectInterval = true;
                        if ((intervalFinish > startTime && intervalFinish < finishTime))
                            intersectInterval = true;
                        if ((intervalStart <= startTime && finishTime <= intervalFinish))
                            intersectInterval = true;

                        if (intersectInterval)
                        {
                            intersectAction = true;
                            actionIDIntersected = actionEntity.id.id;
                            break;
                        }
                    }
                }
            }

            return intersectAction;
        }

        /// <summary>
        /// Reports whether the relevant start time has reached the limit for placing actions in the
        /// current turn. A double action uses the startTime passed in; otherwise the time comes
        /// from the prediction time during Time_Placement, or from the selected unit's last action.
        /// </summary>
        public static bool IsInternalLate(bool isDoubleAction = false, float startTime = 0f)
        {
            if (!isDoubleAction)
            {
                if (Contexts.sharedInstance.input.combatUIMode.e == CombatUIModes.Time_Placement)
                    startTime = Contexts.sharedInstance.combat.predictionTime.f;
                else
                    startTime = ActionUtility.GetLastActionTime(IDUtility.GetSelectedCombatEntity());
            }

            float startTimeNorm;
            GetTimelineNormalizedValue(startTime, out startTimeNorm);

            if (startTimeNorm >= DataShortcuts.sim.maxActionTimePlacement)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Converts an absolute time into a time within the turn by subtracting currentTurn × 5,
        /// e.g. time 17.5 in turn 3 gives 2.5.
        /// </summary>
        public static void GetTimelineNormalizedValue(float inputActionTime, out float finalActionTime)
        {
            var currentTurn = Contexts.sharedInstance.combat.currentTurn.i;
            var normalizedTime = inputActionTime - (currentTurn * 5f);
            finalActionTime = normalizedTime;
        }

        /// <summary>
        /// Uses a duration of 1 when no action is selected; otherwise it asks DataHelperAction for
        /// the painted action's duration.
        /// </summary>
        public static float GetPaintedTimePlacementDuration()
        {
            InputContext inputContext = Contexts.sharedInstance.input;

            if (!inputContext.hasSelectedAction)
                return 1f;

            return DataHelperAction.GetPaintedActionDuration(inputContext.selectedAction.lookupKey);
        }

        /// <summary>
        /// Checks the painted interval at the current prediction time against all the selected
        /// unit's timed actions except movement ones, using the same three overlap tests as
        /// IsIntervalOverlapped. It reads unitSelected directly, so a unit must be selected before
        /// calling it.
        /// </summary>
        public static bool IsSelectedActionPlaceable()
        {
            var inputContext = Contexts.sharedInstance.input;
            var combatContext = Contexts.sharedInstance.combat;
            var actionContext = Contexts.sharedInstance.action;

            var unitID = combatContext.unitSelected.id;
            var timeCalculated = combatContext.predictionTime.f;
            var durationPainted = GetPaintedTimePlacementDuration();
            var finishCalculated = timeCalculated + durationPainted;
            var actions = actionContext.GetEntitiesWithActionOwner(unitID);

            var validPlacement = true;
            
            foreach (var existingAction in actions)
            {
                if (existingAction.hasStartTime && existingAction.hasDuration)
                {
                    if (existingAction.hasDataLinkActionMovement)
                    {
                        continue;
                    }
                    
                    var timeAction = existingAction.startTime.f;
                    var durationAction = existingAction.duration.f;
                    var finishAction = timeAction + durationAction;

                    bool intersect = false;
                    
                    if ((timeAction > timeCalculated && timeAction < finishCalculated))
                        intersect = true;
                    if ((finishAction > timeCalculated && finishAction < finishCalculated))
                        intersect = true;
                    if ((timeAction <= timeCalculated && finishCalculated <= finishAction))
                        intersect = true;

                    if (intersect)
                    {
                        validPlacement = false;
                        break;
                    }
                }
            }

            return validPlacement;
        }

        /// <summary>
        /// Lowers the weight toward zero at multiplier per unscaled second, e.g. 1.0 with
        /// multiplier 2 and a 0.1 s frame gives 0.8. Unscaled time keeps the decay going while time
        /// scale is changed, and values roughly equal to zero snap to exactly 0 so later calls
        /// return early.
        /// </summary>
        public static void UpdatePilotFeed(ref float pilotFeedWeight, float multiplier)
        {
            if (UtilityMath.RoughlyEqual(pilotFeedWeight, 0f))
                return;

            float target = Mathf.Max(0f, pilotFeedWeight - Time.unscaledDeltaTime * multiplier);
            if (UtilityMath.RoughlyEqual(target, 0f))
                target = 0f;

            pilotFeedWeight = target;
        }
    }
}
