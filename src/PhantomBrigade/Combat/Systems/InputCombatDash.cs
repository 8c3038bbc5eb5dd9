/*
 * Handles dash targeting input each frame. It acts only while the CombatMain input context is
 * available, the UI is in location targeting and the selected action's data paints a dash. Cancel
 * or a secondary click ends targeting. Otherwise a confirm press, or a primary click when no UI is
 * blocking clicks, tries to place the dash.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class InputCombatDash : IExecuteSystem
	{
		private InputContext input;
		private GameContext game;

		public InputCombatDash(Contexts contexts)
		{
			input = contexts.input;
			game = contexts.game;
		}

		public void Execute()
		{
			if (!InputHelper.IsInputAvailableInContext("CombatMain"))
			{
				return;
			}
			if (input.combatUIMode.e != CombatUIModes.Targeting_Locations || !input.hasSelectedAction)
			{
				return;
			}
			// The entry is dereferenced directly, so the selected lookup key must resolve to an
			// action.
			if (DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey, true).dataCore.paintingType != PaintingType.Dash)
			{
				return;
			}
			Rewired.Player player = InputHelper.player;
			if (player.GetButtonDown(InputAction.Cancel) || player.GetButtonDown(InputAction.MouseSecondary))
			{
				InputCombatDashUtility.Cancel();
				game.isInputBlocked = true;
				return;
			}
			// Gamepad players confirm with the Confirm action and mouse players with the primary
			// button.
			if (!game.isUIObstructingClicks && player.GetButtonDown(InputHelper.gamepad ? InputAction.Confirm : InputAction.MousePrimary))
			{
				InputCombatDashUtility.AttemptTargeting();
			}
		}
	}
}
