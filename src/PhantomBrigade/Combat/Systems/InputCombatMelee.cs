/*
 * Handles melee targeting input each frame, using the same gates as dash targeting: the CombatMain
 * context, location targeting mode, and a selected action whose data paints melee. Cancel ends
 * targeting and blocks input. Otherwise the held state of the toggle-target button is mirrored
 * into the modifier flag, and a confirm press or primary click tries to place the melee action.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class InputCombatMelee : IExecuteSystem
	{
		private InputContext input;
		private GameContext game;

		public InputCombatMelee(Contexts contexts)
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
			if (DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey, true).dataCore.paintingType != PaintingType.Melee)
			{
				return;
			}
			Rewired.Player player = InputHelper.player;
			if (player.GetButtonDown(InputAction.Cancel) || player.GetButtonDown(InputAction.MouseSecondary))
			{
				InputCombatMeleeUtility.Cancel();
				game.isInputBlocked = true;
				return;
			}
			bool button = player.GetButton(InputAction.CombatToggleTarget);
			// The flag is written only when the held state changes.
			if (input.isModifierUsed != button)
			{
				input.isModifierUsed = button;
			}
			if (!game.isUIObstructingClicks && player.GetButtonDown(InputHelper.gamepad ? InputAction.Confirm : InputAction.MousePrimary))
			{
				InputCombatMeleeUtility.AttemptTargeting();
			}
		}
	}
}
