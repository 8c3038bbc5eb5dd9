/*
 * Turns a painted point into one or more wait actions for the selected unit. The rounded painted
 * distance from the end of the unit's previous path sets the duration through the paint-to-seconds
 * scalar. The direction snaps to a multiple of 45 degrees when it is close to one. The first
 * action starts at the unit's last action time and is cut at the turn boundary, and the remainder
 * is spread over later turns as extra actions. Both finishing and cancelling end with
 * ExitWaitPainting.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using Rewired;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public static class InputCombatWaitDrawingUtility
	{
		public static void AttemptFinish()
		{
			InputContext input = Contexts.sharedInstance.input;

			CombatEntity unitSelectedCombat = IDUtility.GetSelectedCombatEntity();
			if (unitSelectedCombat == null) {
				return;
			}
			int currentTurn = Contexts.sharedInstance.combat.currentTurn.i;
			// New actions are chained after the unit's last action. The previous path end at that
			// time is the origin for both distance and direction.
			float previousStartTime = unitSelectedCombat.GetLastActionTime(true);

			PathUtility.GetProcessedPathDataAtTime(unitSelectedCombat, previousStartTime, out Vector3 previousPathEnd, out Vector3 previousPathDir, out Area.AreaNavLinkType areaNavLinkType, out int areaNavLinkID, out bool areaNavMaxed);
			Vector3 posFinish = input.targetPaintPoint.v;
			float radius = Vector3.Distance(previousPathEnd, posFinish);
			// Distance is rounded to whole units, so 7.4 becomes 7, and that rounded value also
			// sets the duration.
			radius = Mathf.RoundToInt(radius);
			Vector3 targetedDir = Utilities.GetDirection(previousPathEnd, posFinish).Flatten();
			Vector3 targetedRotationEuler = Quaternion.LookRotation(targetedDir).eulerAngles;
			// Snapping example: 88 degrees rounds to 90, a multiple of 45, so 90 is used. 62
			// rounds to 60, which is not a multiple of 45, so the raw 62 is kept.
			int targetedRotationRound = Mathf.RoundToInt(targetedRotationEuler.y / 5.0f) * 5;
			float targetedRotation = ((targetedRotationRound % 45) == 0) ? targetedRotationRound : targetedRotationEuler.y;
			targetedDir = Quaternion.Euler(0f, targetedRotation, 0f) * Vector3.forward;
			// The final point is rebuilt from the rounded radius and the adjusted direction, so it
			// can differ slightly from the painted point.
			posFinish = previousPathEnd + targetedDir * radius;
			float durationTotalSeconds = radius * DataShortcuts.sim.paintToSecondsScalar;
			float startTime = previousStartTime;
			float startTimeNext = startTime + durationTotalSeconds;

			float turnLength = Contexts.sharedInstance.combat.turnLength.i;
			float nextTurnBound = turnLength * (currentTurn + 1);
			// Refuses when the chain already starts past the end of the current turn.
			if (startTime > nextTurnBound) {
				Debug.LogWarning($"Blocked attempted creation of an action with start time of {startTime}, which goes past current turn bounds");
				return;
			}

			PersistentEntity unitSelectedPersistent = unitSelectedCombat.GetLinkedPersistentEntity();
			bool isTargetValid = ScenarioUtility.IsNewTargetPositionAllowed(input.selectedAction.lookupKey, unitSelectedPersistent, unitSelectedCombat, posFinish);
			if (!isTargetValid) {
				AudioUtility.CreateAudioEvent("ui_unit_action_objective_invalid_2d");
				return;
			}

			// Adjust duration to fit the current turn
			float durationCurrentTurn = Mathf.Min(durationTotalSeconds, nextTurnBound - startTime);
			float endTime = startTime + durationCurrentTurn;
			// If less than half a second is left in this turn, no action is created and wait
			// drawing simply ends.
			if (durationCurrentTurn < 0.5f) {
				ExitWaitPainting();
				return;
			}

			// Create the first action
			bool isCreated;
			ActionEntity actionEntity = DataHelperAction.InstantiateSelectedActionEntity(unitSelectedCombat, startTime, out isCreated);
			if (!isCreated) {
				actionEntity.isDestroyed = true;
			}
			else {
				actionEntity.ReplaceDuration(durationCurrentTurn);
				actionEntity.ReplaceTargetedDirection(targetedDir);
				actionEntity.ReplaceTargetedPoint(posFinish);
				Debug.Log($"Creating wait action with start time of {startTime}, duration of {durationCurrentTurn} and end time of {endTime}, target point {posFinish}");

				// Keep creating actions in later turns if the duration was cut
				int maxIterations = 0;
				// Example with turn length 5, turn 0, start 3 and 9 seconds in total: the first
				// action covers 3 to 5. The loop then adds 5 to 10 and 10 to 12, and it stops
				// because 12 does not pass 15. These later chunks carry the direction but no
				// targeted point, and the cap of 100 iterations ends the loop.
				while (startTimeNext > nextTurnBound) {
					maxIterations += 1;
					if (maxIterations > 100) {
						Debug.LogWarning("Something went wrong in the while loop handling actions with out of range execution time");
						break;
					}

					startTime = nextTurnBound;
					durationTotalSeconds = startTimeNext - nextTurnBound;
					startTimeNext = startTime + durationTotalSeconds;
					nextTurnBound = turnLength * (currentTurn + 1 + maxIterations);
					durationCurrentTurn = Mathf.Min(durationTotalSeconds, nextTurnBound - startTime);
					endTime = startTime + durationCurrentTurn;

					if (durationCurrentTurn < 0.5f) {
						break;
					}

					actionEntity = DataHelperAction.InstantiateSelectedActionEntity(unitSelectedCombat, startTime, out isCreated);
					if (!isCreated) {
						actionEntity.isDestroyed = true;
						break;
					}
					actionEntity.ReplaceDuration(durationCurrentTurn);
					actionEntity.ReplaceTargetedDirection(targetedDir);
					Debug.LogWarning($"Creating an out of bounds movement action with start time of {startTime}, duration of {durationCurrentTurn} and end time of {endTime}");
				}
			}

			AudioUtility.CreateAudioEvent("ui_unit_action_confirmed");
			ExitWaitPainting();
		}

		public static void Cancel()
		{
			ExitWaitPainting();
		}

		static void ExitWaitPainting()
		{
			// Reset combat UI mode
			CIViewCombatMarkerTargeting.ins.TryExit();

			// Refresh simulation & helpers
			CIViewCombatTimeline.ins.OnPaintedActionRemoval();
			CIHelperVectorLines.OnPaintedWaitEnd();

			Contexts.sharedInstance.input.ReplaceCombatUIMode(PhantomBrigade.Input.Components.CombatUIModes.Unit_Selection);
		}
	}
}
