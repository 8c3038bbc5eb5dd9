/*
 * Turns painted dash input into an action on the selected unit's timeline, or tears down the dash
 * targeting UI. AttemptTargeting checks the selection and painted data, then finds a start time
 * after the unit's last action and moves it past any overlapping actions. It rejects starts beyond
 * the turn's placement limit, then creates the action, copies in the dash timings and path, and
 * resets the UI to unit selection. Cancel runs the same UI teardown without creating anything.
 */
using System;
using System.Collections.Generic;

using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public static class InputCombatDashUtility 
	{
		public static void AttemptTargeting()
		{
			GameContext gameContext = Contexts.sharedInstance.game;
			CombatContext combatContext = Contexts.sharedInstance.combat;
			InputContext inputContext = Contexts.sharedInstance.input;
			// Input is blocked before any check runs, so even a failed attempt uses up the press.
			gameContext.isInputBlocked = true;
			if (!inputContext.hasSelectedAction || !inputContext.isActionValidated)
			{
				Debug.LogWarning(string.Format("No selected action ({0}) or no validation confirmation found ({1}), can't confirm action", !inputContext.hasSelectedAction, !inputContext.isActionValidated));
				return;
			}
			if (!inputContext.hasPaintedDataDash || !inputContext.hasPaintedPath)
			{
				Debug.LogWarning("No melee data input available, can't confirm action");
				return;
			}
			CombatEntity selectedCombatEntity = IDUtility.GetSelectedCombatEntity();
			if (selectedCombatEntity == null)
			{
				Debug.LogWarning("Failed to find action actor");
				return;
			}
			float lastActionTime = ActionUtility.GetLastActionTime(selectedCombatEntity, true);
			DataContainerAction entry = DataMultiLinker<DataContainerAction>.GetEntry(inputContext.selectedAction.lookupKey, true);
			float paintedTimePlacementDuration = CombatUIUtility.GetPaintedTimePlacementDuration();
			float currentTurn = combatContext.currentTurn.i;
			float turnLength = combatContext.turnLength.i;
			// This is the turn's start in simulation time; for example, turn 2 with a turn length
			// of 5 starts at 10.
			float turnStartTime = turnLength * currentTurn;
			int firstOverlappingActionID;
			// The candidate interval starts just after the last action time. If it collides with
			// another action, the loop below searches for a later slot.
			if (CombatUIUtility.IsIntervalOverlapped(selectedCombatEntity.id.id, entry, lastActionTime + 0.001f, paintedTimePlacementDuration, out firstOverlappingActionID, IDUtility.invalidID, false))
			{
				// The loop makes up to four passes. Each overlap moves the start to the end of the
				// overlapping action; for example, an overlap starting at 3.0 that lasts 1.5 moves
				// the start to 4.5. A pass with no overlap stores that time as the prediction
				// target and stops.
				for (int i = 0; i < 4; i++)
				{
					int overlappingActionID;
					if (CombatUIUtility.IsIntervalOverlapped(selectedCombatEntity.id.id, entry, lastActionTime + 0.001f, paintedTimePlacementDuration, out overlappingActionID, IDUtility.invalidID, false))
					{
						ActionEntity overlappingAction = IDUtility.GetActionEntity(overlappingActionID);
						if (overlappingAction != null)
						{
							float overlapStartTime = overlappingAction.startTime.f;
							float overlapDuration = overlappingAction.duration.f;
							lastActionTime = overlapStartTime + overlapDuration;
							// On the fourth overlap the search gives up and falls back to
							// GetLastActionTime called with false.
							if (i == 3)
							{
								lastActionTime = ActionUtility.GetLastActionTime(selectedCombatEntity, false);
                                Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(lastActionTime);
							}
						}
					}
					else
					{
                        Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(lastActionTime);
						break;
					}
				}
			}
			// Starts at or past the turn's placement limit are dropped silently. For example, with
			// a turn start of 10 and a limit of 4, a start of 14 or later is rejected.
			if (lastActionTime >= turnStartTime + DataShortcuts.sim.maxActionTimePlacement)
			{
				return;
			}
			PaintedPath paintedPath = inputContext.paintedPath;
			// A dash path needs at least two points.
			if (paintedPath.points == null || paintedPath.points.Count < 2)
			{
				Debug.LogWarning("Dash action has too few points or is null");
				return;
			}
			bool isCreated;
			// The action is created at the resolved start time. If isCreated is false, no action
			// exists and the attempt stops.
			ActionEntity dashAction = DataHelperAction.InstantiateSelectedActionEntity(selectedCombatEntity, lastActionTime, out isCreated, true);
			if (!isCreated)
			{
				Debug.LogWarning("Failed to instantiate valid action");
				return;
			}
			PaintedDataDash paintedDataDash = inputContext.paintedDataDash;
			dashAction.ReplaceMovementDash(paintedDataDash.durationDashOut, paintedDataDash.durationDashAlign);
			dashAction.isMovementPathChanged = true;
			// New lists copy the painted points and links, so the action keeps its own path if the
			// painted data changes later.
			dashAction.ReplaceMovementPath(new List<Vector3>(paintedPath.points),
                new List<Area.AreaNavLink>(paintedPath.links));
			AudioUtility.CreateAudioEvent("ui_target_switched");
			WorldUICombat.OnPaintedDashEnd();
			WorldUICombat.OnRangeEnd(-1, IDUtility.invalidID);
			CIViewCombatTimeline.ins.OnPaintedActionRemoval();
			CIViewCombatMarkerMelee.ins.OnEnd();
			inputContext.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
			// Replacing the prediction target with its current value raises Entitas' replaced
			// notification again, so listeners refresh.
			combatContext.ReplacePredictionTimeTarget(Contexts.sharedInstance.combat.predictionTimeTarget.f);
		}

		/// <summary>
		/// Cancel mirrors AttemptTargeting's UI teardown and adds a deselect sound; the caller is
		/// left to block input.
		/// </summary>
		public static void Cancel()
		{
			Debug.Log("Canceling dash targeting");
			Contexts.sharedInstance.input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
			AudioUtility.CreateAudioEvent("ui_unit_deselect");
			WorldUICombat.OnPaintedDashEnd();
			WorldUICombat.OnRangeEnd(-1, IDUtility.invalidID);
			CIViewCombatTimeline.ins.OnPaintedActionRemoval();
			CIViewCombatMarkerMelee.ins.OnEnd();
		}
	}
}
