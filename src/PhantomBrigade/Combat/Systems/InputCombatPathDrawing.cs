/*
 * Per-frame system that listens for cancel and confirm presses while the combat UI is in path
 * drawing mode with an action selected. It hands those presses to InputCombatPathDrawingUtility.
 */
using UnityEngine;
using Entitas;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Combat.Systems;
using Area;
using PhantomBrigade.Combat;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class InputCombatPathDrawing : IExecuteSystem
    {
        InputContext input;
        GameContext game;

        public InputCombatPathDrawing(Contexts contexts)
        {
            game = contexts.game;
            input = contexts.input;
        }

        public void Execute()
        {
            if (!InputHelper.IsInputAvailableInContext("CombatMain"))
            {
                return;
            }

            if (input.combatUIMode.e != CombatUIModes.Path_Drawing || !input.hasSelectedAction)
            {
                return;
            }

            var player = InputHelper.player;

            // Cancel is checked first and returns, so pressing cancel and confirm in the same
            // frame only cancels.
            if (player.GetButtonDown(InputAction.Cancel) || player.GetButtonDown(InputAction.MouseSecondary))
            {
                InputCombatPathDrawingUtility.Cancel();
                return;
            }

            if (!game.isUIObstructingClicks)
            {
                if (player.GetButtonDown(InputHelper.gamepad ? InputAction.Confirm : InputAction.MousePrimary))
                {
                    InputCombatPathDrawingUtility.AttemptFinish();

                    // AttemptFinish leaves path drawing mode only when the action was created. A
                    // rejected destination keeps the mode and input stays unblocked, so drawing
                    // can go on.
                    if (input.combatUIMode.e != CombatUIModes.Path_Drawing)
                    {
                        game.isInputBlocked = true;
                    }
                }
            }
        }
    }
}
