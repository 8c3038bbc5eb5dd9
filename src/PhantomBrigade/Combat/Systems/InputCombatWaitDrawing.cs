/*
 * Per-frame input system for drawing a wait action. It runs only in Wait_Drawing mode, with an
 * action selected and CombatMain input available. Cancel is handled first, and a confirm press is
 * ignored while UI obstructs clicks. Both outcomes pass to InputCombatWaitDrawingUtility and block
 * further input for the frame.
 */
using Entitas;
using PhantomBrigade.Input.Systems;
using Rewired;

namespace PhantomBrigade.Combat.Systems
{
	public class InputCombatWaitDrawing : IExecuteSystem
	{
		readonly InputContext input;

		readonly GameContext game;

		public InputCombatWaitDrawing(Contexts contexts)
		{
			input = contexts.input;
			game = contexts.game;
		}

		public void Execute()
		{
			if (!InputHelper.IsInputAvailableInContext("CombatMain")) {
				return;
			}
			if (input.combatUIMode.e != PhantomBrigade.Input.Components.CombatUIModes.Wait_Drawing || !input.hasSelectedAction) {
				return;
			}

			Rewired.Player player = InputHelper.player;
			bool cancel = player.GetButtonDown(InputAction.Cancel) || player.GetButtonDown(InputAction.MouseSecondary);
			if (cancel) {
				InputCombatWaitDrawingUtility.Cancel();
				game.isInputBlocked = true;
				return;
			}

			if (!game.isUIObstructingClicks) {
				bool confirm = InputHelper.gamepad ? player.GetButtonDown(InputAction.Confirm) : player.GetButtonDown(InputAction.MousePrimary);
				if (confirm) {
					InputCombatWaitDrawingUtility.AttemptFinish();
					game.isInputBlocked = true;
					return;
				}
			}
		}
	}
}
