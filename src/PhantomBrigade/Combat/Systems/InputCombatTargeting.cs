/*
 * Per-frame system for the unit and location targeting modes of actions whose painting type is
 * Targeting. It forwards cancel and confirm presses to InputCombatTargetingUtility, blocking input
 * on either, and stops once the mode has left targeting. While targeting continues, the player can
 * switch between unit and location targeting. Switching is disabled when the part in the action's
 * equipment socket is tagged type_target_environment. On gamepad a button toggles the mode, while
 * on keyboard the mode follows whether the toggle key is held.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class InputCombatTargeting : IExecuteSystem
    {
        InputContext input;
        GameContext game;

        public InputCombatTargeting(Contexts contexts)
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

            CombatUIModes modeActive = input.combatUIMode.e;
            if ((modeActive != CombatUIModes.Targeting_Units && modeActive != CombatUIModes.Targeting_Locations) || !input.hasSelectedAction)
            {
                return;
            }

            DataContainerAction action = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
            // Other painting types are ignored here, even in the targeting modes.
            if (action.dataCore.paintingType != PaintingType.Targeting)
            {
                return;
            }

            var player = InputHelper.player;

            if (player.GetButtonDown(InputAction.Cancel) || player.GetButtonDown(InputAction.MouseSecondary))
            {
                game.isInputBlocked = true;
                InputCombatTargetingUtility.Cancel();
                return;
            }

            if (!game.isUIObstructingClicks)
            {
                if (player.GetButtonDown(InputHelper.gamepad ? InputAction.Confirm : InputAction.MousePrimary))
                {
                    game.isInputBlocked = true;
                    InputCombatTargetingUtility.AttemptTargeting();
                }
            }

            // return in case targeting succeeded, no point in checking camera toggle if targeting is confirmed
            modeActive = input.combatUIMode.e;
            // The mode is read again because confirming may have moved the UI out of targeting.
            // Any mode other than the two targeting ones blocks input and skips mode switching.
            if (modeActive != CombatUIModes.Targeting_Units && modeActive != CombatUIModes.Targeting_Locations)
            {
                game.isInputBlocked = true;
                return;
            }

            // check if current parameters prevent switching
            PersistentEntity entityPersistent = IDUtility.GetLinkedPersistentEntity(IDUtility.GetCombatEntity(Contexts.sharedInstance.combat.unitSelected.id));
            // Switching stays allowed when the action has no equipment data or no part sits in its
            // socket.
            bool preventModeSwitching = false;
            if (action.dataEquipment != null)
            {
                EquipmentEntity entityWeapon = EquipmentUtility.GetPartInUnit(entityPersistent, action.dataEquipment.partSocket);
                if (entityWeapon != null)
                {
                    if (EquipmentUtility.IsPartTaggedAs(entityWeapon, "type_target_environment"))
                    {
                        preventModeSwitching = true;
                    }
                }
            }

            // targeting mode switch handling
            if (!preventModeSwitching)
            {
                if (InputHelper.gamepad)
                {
                    // switching to precision mode only via gamepad button that doesn't have similar binding on keyboard
                    // to gamepad user, the trigger simply toggles between what's already available to keyboard+mouse users
                    if (player.GetButtonDown(InputAction.GamepadActionLeft))
                    {
                        // Each press flips between the two targeting modes and returns at once, so
                        // only one flip happens per frame.
                        CombatUIModes modePrecision = input.combatUIMode.e == CombatUIModes.Targeting_Units ? CombatUIModes.Targeting_Locations : CombatUIModes.Targeting_Units;
                        if (modePrecision != input.combatUIMode.e)
                        {
                            UnityEngine.Debug.Log($"Replacing combat UI mode with {modePrecision}");
                            input.ReplaceCombatUIMode(modePrecision);
                            return;
                        }
                    }
                }
                else
                {
                    // assume input.combatUIMode.e is either Targeting_Units or Targeting_Locations
                    CombatUIModes modePrecision = player.GetButton(InputAction.CombatToggleTarget) ? CombatUIModes.Targeting_Locations : CombatUIModes.Targeting_Units;
                    // Keyboard mode follows the key state: holding CombatToggleTarget keeps
                    // location targeting, and releasing it returns to unit targeting on the next
                    // frame. The mode is replaced only when it differs, so nothing is replaced
                    // while the key state is steady.
                    if (modePrecision != input.combatUIMode.e)
                    {
                        input.ReplaceCombatUIMode(modePrecision);
                    }
                }
            }
        }
    }
}
