/*
 * Per-frame input system that is active in the Unit_Selection and Time_Placement modes. On
 * gamepad, it toggles timeline focus and, while the timeline is focused, scrubs the prediction
 * time target with the zoom axis. During time placement it also updates the painted action
 * preview. Without a gamepad, and only in Unit_Selection, the seven combat action shortcuts pick
 * an action by index.
 */
using System;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Systems;
using Rewired;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class InputCombatUnitSelection : IExecuteSystem
	{
		readonly InputContext input;

		readonly CombatContext combat;

		readonly GameContext game;

		public InputCombatUnitSelection(Contexts contexts)
		{
			input = contexts.input;
			combat = contexts.combat;
			game = contexts.game;
		}

		public void Execute()
		{
			if (!InputHelper.IsInputAvailableInContext("CombatMain")) {
				return;
			}

			var mode = input.combatUIMode.e;
			bool modeAllowsUnitSelection = mode == PhantomBrigade.Input.Components.CombatUIModes.Unit_Selection;
			bool modeAllowsVisibilitySwitching = mode == PhantomBrigade.Input.Components.CombatUIModes.Time_Placement;
			if (!modeAllowsUnitSelection && !modeAllowsVisibilitySwitching) {
				return;
			}

			// Gamepad controls
			if (InputHelper.gamepad) {
				// Each direction-down press flips timeline focus.
				if (InputHelper.CheckAndConsumeAction(InputAction.DirectionDown)) {
					bool oldValue = input.isTimelineFocused;
					input.isTimelineFocused = !oldValue;
					Debug.Log(input.isTimelineFocused ? "Timeline is now focused" : "Timeline is no longer focused");
				}

				// Time scrubbing
				float zoomAxisValue = -InputHelper.player.GetAxis(InputAction.CameraZoom);
				// The zoom axis is negated and scaled by the settings multiplier and the
				// sensitivity. A roughly zero axis leaves the time unchanged.
				if (input.isTimelineFocused && !UtilityMath.RoughlyEqual(zoomAxisValue, 0f)) {
					zoomAxisValue *= InputHelper.settings.gamepadScrubMultiplier;
					zoomAxisValue *= InputHelper.gamepadScrubSensitivity;
					float turnLength = Contexts.sharedInstance.combat.turnLength.i;
					int turnCurrent = Contexts.sharedInstance.combat.currentTurn.i;
					float time = turnLength * turnCurrent;
					// The time is clamped to the current turn window. With turn length 5 and turn
					// 2 the window is 10 to 15, so 14.8 plus a step of 0.5 becomes 15.
					float scheduledTime = Mathf.Clamp(combat.predictionTimeTarget.f + zoomAxisValue, time, time + turnLength);
					combat.ReplacePredictionTimeTarget(scheduledTime);
					// In time placement, the timeline preview of the painted action is refreshed
					// with the new start time and the painted duration.
					if (modeAllowsVisibilitySwitching) {
						CombatEntity unitActionSource = IDUtility.GetCombatEntity(combat.unitSelected.id);
						PersistentEntity unitActionSourceIns = unitActionSource.GetLinkedPersistentEntity();
						if (unitActionSource != null && unitActionSourceIns != null && input.hasSelectedAction) {	
							DataContainerAction action = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
							float duration = CombatUIUtility.GetPaintedTimePlacementDuration();
							CIViewCombatTimeline.ins.OnPaintedActionChange(unitActionSourceIns.id.id, scheduledTime, duration, action);
						}
					}
				}
			}
			// Action selection via shortcuts
			else if (modeAllowsUnitSelection) {
				// Only the first pressed shortcut is taken, checked in order 1 to 7. A value of -1
				// means no shortcut was pressed this frame, and nothing is selected.
				int actionIndex = -1;
				if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction1)) {
					actionIndex = 0;
				}
				else if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction2)) {
					actionIndex = 1;
				}
				else if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction3)) {
					actionIndex = 2;
				}
				else if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction4)) {
					actionIndex = 3;
				}
				else if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction5)) {
					actionIndex = 4;
				}
				else if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction6)) {
					actionIndex = 5;
				}
				else if (InputHelper.CheckAndConsumeAction(InputAction.CombatAction7)) {
					actionIndex = 6;
				}
				if (actionIndex != -1) {
					CIViewCombatAction.ins.OnActionSelectByIndex(actionIndex);
				}
			}
		}
	}
}
