/*
 * Per-frame combat input system that tracks player idleness and camera movement, then handles unit
 * selection. Movement input resets an idle timer and stops unit following; once the timer passes
 * two seconds, the combat context is flagged idle. Selection runs only in unit selection or replay
 * mode, or while simulating. It is also skipped during cutscenes, scenario intros, active comms,
 * or before the selection feature is unlocked. Clicks pick from a cached group of positioned units
 * that are not hidden, landing or destroyed, and a double press starts following the picked unit.
 * Gamepad tab buttons or keyboard unit keys cycle or pick units by index.
 */
using UnityEngine;
using UnityEngine.UI;
using Entitas;
using System.Linq;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using Cinemachine;
using PhantomBrigade.Game;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class InputCombatShared : IExecuteSystem
    {
        private InputContext input;
        private CombatContext combat;
        private GameContext game;

        IGroup<CombatEntity> combatEntities;

        public InputCombatShared(Contexts contexts)
        {
            input = contexts.input;
            combat = contexts.combat;
            game = contexts.game;
            // The group is built once here and kept current by Entitas as entities change, so
            // Execute reads it each frame without querying again.
            combatEntities = contexts.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.Position).NoneOf(CombatMatcher.Hidden, CombatMatcher.LandingData, CombatMatcher.Destroyed));
        }

        public void Execute()
        {
            // input and idle state tracking (mostly related to tutorial stuff)

            bool validInputContext = InputHelper.IsInputAvailableInContext("CombatMain");
            // The tutorial context alone is enough to run idle tracking and selection, even when
            // the main combat context is unavailable.
            bool validInputContextAlt = InputHelper.IsInputAvailableInContext("SharedTutorial");
            if (!validInputContext && !validInputContextAlt)
            {
                return;
            }

            // Any non-zero movement vector counts as activity for both the camera flag and the
            // idle timer.
            bool inputEarly = InputHelper.GetInputForMovement() != Vector3.zero;

            if (inputEarly)
            {
                input.isActionCameraMove = true;
            }

            // The timer advances with unscaled time, so pausing or slowing the game does not stop
            // idle detection.
            if (input.hasTimeWithoutInput)
            {
                if (inputEarly)
                {
                    input.timeWithoutInput.f = 0f;
                }
                else
                {
                    input.timeWithoutInput.f += TimeCustom.unscaledDeltaTime;
                }
            }

            // Example: after 2.5 seconds without movement the player becomes idle, and one frame
            // of movement resets the timer to 0 and clears the flag. At exactly 2 seconds neither
            // branch runs and the flag keeps its value.
            if (input.timeWithoutInput.f < 2f && combat.isPlayerIdle)
            {
                combat.isPlayerIdle = false;
            }
            else if (input.timeWithoutInput.f > 2f && !combat.isPlayerIdle)
            {
                combat.isPlayerIdle = true;
            }

            // Moving the camera manually ends unit following.
            if (input.isActionCameraMove && input.hasUnitToFollow)
            {
                input.RemoveUnitToFollow();
            }

            // unit selection input - independent from input context
            CombatUIModes modeActive = input.combatUIMode.e;
            bool modeValid = modeActive == CombatUIModes.Unit_Selection || modeActive == CombatUIModes.Replay;
            bool canSelectEarly = combat.Simulating;

            // The idle and camera tracking above has already run for this frame when this gate
            // returns.
            if ((!modeValid && !canSelectEarly) || game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
                return;

            // -- Ignore input if there are comms playing at the bottom of the screen. Comms will likely block the UI if it's open.
            if (CIViewCombatComms.AreCommsActive())
                return;

            // disable combat selection unit feature if it has been locked out
            if (!OverworldUtility.IsFeatureUnlocked("feature_combat_unit_selection"))
            {
                return;
            }

            // Cancel drops unit following and closes an open action context menu. Conditional
            // hints are rechecked only when that menu was actually open.
            if (InputHelper.CheckAndConsumeAction(InputAction.Cancel) || InputHelper.CheckAndConsumeAction(InputAction.MouseSecondary))
            {
                if (input.hasUnitToFollow)
                {
                    input.RemoveUnitToFollow();
                }

                if (CIViewCombatAction.ins.IsContextOpen())
                {
                    CIViewCombatAction.ins.CloseContext();
                    ScenarioUtility.RecheckConditionalHints();
                }
            }

            int actionSelectUnit = InputHelper.gamepad ? InputAction.Confirm : InputAction.MousePrimary;

            // Selection is skipped while UI blocks clicks. The double-press check runs only after
            // a unit is selected, and following is replaced only when it points at a different
            // unit.
            if (!game.isUIObstructingClicks && InputHelper.CheckAndConsumeAction(actionSelectUnit))
            {
                // note: this method also updates CombatContext in case the selection got changed
                InputCombatUnitSelectionUtility.AttemptUnitSelection(combatEntities.GetEntities());

                if (combat.hasUnitSelected)
                {
                    if (InputHelper.player.GetButtonDoublePressDown(actionSelectUnit))
                    {
                        if (!input.hasUnitToFollow || input.unitToFollow.id != combat.unitSelected.id)
                        {
                            input.ReplaceUnitToFollow(combat.unitSelected.id);
                        }
                    }
                }
            }

            // gamepad shares selection controls with the tab buttons on the timeline
            // switching and unit index picking accessible via the same buttons on the keyboard typically
            if (InputHelper.gamepad)
            {
                // Previous and next tabs shift the selection backwards or forwards through
                // CIViewCombatMode, and both can fire in the same frame.
                if (InputHelper.CheckAndConsumeAction(InputAction.UITabPrevious))
                {
                    CIViewCombatMode.ins.OnUnitSelectionOffset(false);
                }

                if (InputHelper.CheckAndConsumeAction(InputAction.UITabNext))
                {
                    CIViewCombatMode.ins.OnUnitSelectionOffset(true);
                    return;
                }
            }
            else
            {
                if (InputHelper.CheckAndConsumeAction(InputAction.CombatNextUnit))
                {
                    CombatUIUtility.SelectNextUnit();
                }

                // alternative unit selection controls (escape direct checks to prevent multiple checks in off-combat sections)
                int indexTemp = -1;
                // The else-if chain checks keys only until the first pressed one, so at most one
                // index is picked per frame. Keys 1 to 6 map to indices 0 to 5; for example,
                // CombatUnit3 gives index 2. An index of -1 means none was pressed.
                if (InputHelper.CheckAndConsumeAction(InputAction.CombatUnit1))
                {
                    indexTemp = 0;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.CombatUnit2))
                {
                    indexTemp = 1;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.CombatUnit3))
                {
                    indexTemp = 2;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.CombatUnit4))
                {
                    indexTemp = 3;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.CombatUnit5))
                {
                    indexTemp = 4;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.CombatUnit6))
                {
                    indexTemp = 5;
                }

                if (indexTemp != -1)
                {
                    Debug.Log($"Selecting unit {indexTemp}");
                    CIViewCombatMode.ins.OnUnitSelectionByIndex(indexTemp);
                }
            }
        }
    }
}
