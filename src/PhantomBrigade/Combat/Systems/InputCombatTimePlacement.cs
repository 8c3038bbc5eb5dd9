/*
 * Per-frame input system for the time placement step of a selected action. It runs only while the
 * CombatMain input context is available, the UI is in Time_Placement and an action is selected.
 * Cancel or secondary mouse is checked before confirm, and either one hands off to CombatUIUtility
 * and blocks further input this frame.
 */
using Entitas;
using PhantomBrigade.Input.Systems;
using Rewired;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class InputCombatTimePlacement : IExecuteSystem
	{
		readonly InputContext input;

		readonly GameContext game;

		public InputCombatTimePlacement(Contexts contexts)
		{
			input = contexts.input;
			game = contexts.game;
		}

		public void Execute()
		{
			if (!InputHelper.IsInputAvailableInContext("CombatMain")) {
				return;
			}
			if (input.combatUIMode.e != PhantomBrigade.Input.Components.CombatUIModes.Time_Placement || !input.hasSelectedAction) {
				return;
			}

			Rewired.Player player = InputHelper.player;
			bool cancel = player.GetButtonDown(InputAction.Cancel) || player.GetButtonDown(InputAction.MouseSecondary);
			if (cancel) {
				CombatUIUtility.CancelTimePlacement();
				game.isInputBlocked = true;
				return;
			}

			bool confirm;
			// The gamepad confirms with the Confirm button and the mouse with the primary button.
			if (InputHelper.gamepad) {
				confirm = player.GetButtonDown(InputAction.Confirm);
			}
			else {
				confirm = player.GetButtonDown(InputAction.MousePrimary);
			}

			if (confirm) {
				CombatUIUtility.AttemptToFinishTimePlacement();
				game.isInputBlocked = true;
				return;
			}
		}
	}
}
