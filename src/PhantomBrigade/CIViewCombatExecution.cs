/*
 * Runs the combat execute panel. It turns the Confirm input or the simulate button into a turn
 * advance, and shows execution and prediction state in its widgets. CheckAndAttemptExecution
 * checks the UI mode, cutscenes, tutorial, comms and scenario step rules. It then scans the
 * player's units for one with no pending action, and either opens a confirmation dialog or calls
 * ConfirmExecution directly. ConfirmExecution may fire an on-execution-start scenario transition
 * and then raises the combat turn counter. Other code calls OnExecutionStart/End, RedrawTime and
 * OnProjectionInterpolation to push state in, and the last projection values are cached so
 * RefreshFeatureDependentUI can replay them.
 */
using UnityEngine;
using Entitas;
using Sirenix.OdinInspector;

using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Functions;

using System.Collections.Generic;
using System.Linq;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade
{
    public class CIViewCombatExecution : CIView
    {
        /// <summary>
        /// Singleton assigned in Awake; instance methods such as OnExecutionAvailabilityChange and
        /// RefreshFeatureDependentUI reach widgets through it as well.
        /// </summary>
        public static CIViewCombatExecution ins;

        public GameObject holderRoot;
        public UIHideable hideableExecuteMain;
        public UIHideable hideableExecuteTime;
        public UIHideable hideableExecuteLock;
        public UIHideable hideableExecutePrediction;

        [UnityEngine.Space(8)]
        public CIButton buttonSimulate;
        public CIButton buttonSimulateLocked;
        public CIButton buttonPredictionToggle;

        [UnityEngine.Space(8)]
        public UILabel labelSeconds;
        public UILabel labelMilliseconds;
        public UILabel labelSecondsGlobal;
        public UILabel labelMillisecondsGlobal;
        public UILabel labelTurn;
        public UITexture textureTimeScrollTop;
        public UITexture textureTimeScrollBottom;

        [UnityEngine.Space(8)]
        public UIHideable hideableTimeGlobal;
        public UIHideable hideableWarningProjection;
        public UIHideable hideableWarningOutOfBounds;
        public UISprite spriteProjectionLight;
        public UISprite spriteProjectionFillA;
        public UISprite spriteProjectionFillB;
        public UISprite spriteProjectionIcon;
        public UILabel labelProjectionDeco;
        public Color colorWarningProjectionNormal;
        public Color colorWarningProjectionOutOfBounds;

        public UILabelAnimator labelAnimatorBoot;

        private bool modeLock = false;

        // Remembered state for interpolation values
        private float valueLast;
        /// <summary>
        /// Both are written at the top of OnProjectionInterpolation, before any early return, so a
        /// replay from RefreshFeatureDependentUI reproduces exactly the last input received,
        /// clamped.
        /// </summary>
        private bool outOfBoundsLast;

        // Units that may receive execution commands
        private IGroup<CombatEntity> unitsGroup;

        /// <summary>
        /// True only while the singleton is registered and the player is running.
        /// </summary>
        private static bool IsSafe()
        {
            return ins != null && Application.isPlaying;
        }

        protected override void Awake()
        {
            base.Awake();
            // Set in Awake rather than Start so the instance exists before any other component's
            // Start runs.
            ins = this;
        }

        protected override void Start()
        {
            base.Start();

            // Clicking goes through the same gatekeeping as the keyboard Confirm path in
            // UpdateActive.
            buttonSimulate.callbackOnClick = new UICallback(CheckAndAttemptExecution);
            buttonSimulate.callbackOnHoverStart = new UICallback(() =>
            {
                AudioUtility.CreateAudioEvent("ui_start_hover_on");
            });
            buttonSimulate.callbackOnHoverEnd = new UICallback(() =>
            {
                AudioUtility.CreateAudioEvent("ui_start_hover_off");
            });
            buttonSimulateLocked.callbackOnHoverStart = new UICallback(() =>
            {
                AudioUtility.CreateAudioEvent("ui_start_locked_hover_on");
            });
            buttonSimulateLocked.callbackOnHoverEnd = new UICallback(() =>
            {
                AudioUtility.CreateAudioEvent("ui_start_locked_hover_off");
            });

            buttonPredictionToggle.callbackOnClick = new UICallback(OnPredictionBootButton);

            // Entitas groups track entities as they gain or lose the tag, so each execution check
            // sees the current set of units without rebuilding this.
            unitsGroup = Contexts.sharedInstance.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag));
        }

        protected override void UpdateActive()
        {
            // Skips input handling while combat UI is unsafe, input is unavailable or the debug
            // console is open, so typing there cannot start execution.
            if (!CombatUIUtility.IsCombatUISafe() || !InputHelper.inputAvailable || InputHelper.IsInputContextPresent("DebugConsole"))
            {
                return;
            }

            var mode = Contexts.sharedInstance.input.combatUIMode.e;
            if (mode == Input.Components.CombatUIModes.Unit_Selection)
            {
                // Confirm only triggers execution in Unit_Selection mode; other combat UI modes
                // ignore it here.
                if (InputHelper.CheckAndConsumeAction(InputAction.Confirm, "CombatMain", true))
                {
                    CheckAndAttemptExecution();
                }
            }
        }

        public void Reset()
        {
            // Hides the prediction boot panel and re-enables the simulate button.
            hideableExecutePrediction.SetVisible(false, true, callback: null);

            buttonSimulate.available = true;
        }

        public void OnTimelineHover(bool isHoveredOver)
        {
            // Hovering the timeline swaps the main execute panel for the time readout, and back on
            // hover end.
            hideableExecuteMain.SetVisible(!isHoveredOver, callback: null);
            hideableExecuteTime.SetVisible(isHoveredOver, callback: null);
        }

        private void OnPredictionBootButton()
        {
            // Stores 1 under the prediction feature key in the player base's persistent memory,
            // advances the tutorial only if it is at combat_intro_02, and plays confirmation
            // sounds.
            OverworldUtility.SetMemoryFloat(IDUtility.playerBasePersistent, "feature_combat_prediction", 1f);

            CIViewTutorial.ins.AdvanceIfTutorialMatches("combat_intro_02");
            AudioUtility.CreateAudioEvent("ui_start_locked_hover_on");
            AudioUtility.CreateAudioEvent("ui_unit_action_confirmed");
            AudioUtility.CreateAudioEvent("ui_prediction_activate");
        }

        private void AnimateBoot()
        {

        }

        public void CheckAndAttemptExecution()
        {
            // Each guard below logs a warning and returns, except the scenario execution flag
            // check, which returns silently.
            var mode = Contexts.sharedInstance.input.combatUIMode.e;
            if (!CombatUIUtility.IsCombatUISafe() || mode != Input.Components.CombatUIModes.Unit_Selection)
            {
                Debug.LogWarning("Failed to execute: UI is not in an appropriate mode");
                return;
            }

            var contextGame = Contexts.sharedInstance.game;
            var contextCombat = Contexts.sharedInstance.combat;

            if (contextGame.isCutsceneInProgress || contextCombat.isScenarioIntroInProgress)
            {
                Debug.LogWarning("Failed to execute: ongoing cutscenes");
                return;
            }

            if (CIViewTutorial.ins.IsEntered() || CIViewCombatComms.AreCommsActive())
            {
                Debug.LogWarning("Failed to execute: ongoing tutorial or comms");
                return;
            }

            DataBlockScenarioStep currentStep;
            var currentScenario = ScenarioUtility.GetCurrentScenarioAndStep(out currentStep);
            if (currentScenario == null || currentStep == null)
            {
                Debug.LogWarning("Failed to execute: no current scenario or current step");
                return;
            }

            // A step without a core section does not block execution; only an explicit
            // executionAllowed of false does.
            if (currentStep.core != null && !currentStep.core.executionAllowed)
            {
                Debug.LogWarning("Failed to execute: current step " + currentStep.key + " in scenario " + currentScenario.key + " prohibits execution");
                return;
            }

            var context = Contexts.sharedInstance.action;

            var allowExecution = contextCombat.isScenarioAllowingExecution;
            if (!allowExecution)
            {
                return;
            }

            if (currentStep.transitions != null)
            {
                // When the step transitions at execution start or end and that transition locks
                // execution, a valid state-based transition must already exist, otherwise
                // execution is refused.
                bool transitionOnExecution = currentStep.transitions.transitionMode == ScenarioTransitionEvaluation.OnExecutionStart || currentStep.transitions.transitionMode == ScenarioTransitionEvaluation.OnExecutionEnd;
                if (currentStep.transitions.transitionLocksExecution && transitionOnExecution)
                {
                    var stateTransition = ScenarioUtility.GetSelectedTransitionStateBased();
                    if (stateTransition == null)
                    {
                        Debug.LogWarning("Failed to execute: current step " + currentStep.key + " has no valid transitions, which makes OnExecutionStart evaluation impossible");
                        return;
                    }
                }
            }

            bool warning = false;
            // Looks for a friendly, player-controllable, non-crashing unit that has a linked
            // persistent entity and is active in the scenario, but holds no pending order.
            foreach (var unitEntity in unitsGroup.GetEntities())
            {
                if (!unitEntity.isPlayerControllable) continue;
                if (unitEntity.isCrashing) continue;
                if (!CombatUIUtility.IsUnitFriendly(unitEntity)) continue;

                var unitPersistentEntity = unitEntity.GetLinkedPersistentEntity();
                if (unitPersistentEntity == null) continue;
                bool unitActive = ScenarioUtility.IsUnitActive(unitPersistentEntity, unitEntity);
                if (!unitActive) continue;

                // A unit counts as ordered if it owns at least one action not yet completed; e.g.
                // two units where one owns only completed actions sets the warning and stops the
                // scan.
                var actions = context.GetEntitiesWithActionOwner(unitEntity.id.id);
                bool noActions = true;
                foreach (var action in actions)
                {
                    if (!action.CompletedAction)
                    {
                        noActions = false;
                        break;
                    }
                }

                if (noActions)
                {
                    warning = true;
                    break;
                }
            }

            if (warning)
            {
                // The dialog's confirm runs the parameterless ConfirmExecution (one turn); its
                // cancel runs CancelExecution, which has no body, so the turn stays unchanged.
                var confirmDialog = CIViewDialogConfirmation.ins;

                confirmDialog.Open(
                    Txt.Get("ui_combat", "dialog_no_orders_header"),
                    Txt.Get("ui_combat", "dialog_no_orders_desc"),
                    ConfirmExecution, CancelExecution);
            }
            else
            {
                ConfirmExecution();
            }
        }

        public void ConfirmExecution()
        {
            // Default entry point used by the button, the Confirm key and the dialog: advances
            // exactly one turn.
            ConfirmExecution(1);
        }

        /// <summary>
        /// Re-reads the scenario step because this can run later from the dialog callback or be
        /// called directly, after the checks in CheckAndAttemptExecution.
        /// </summary>
        public void ConfirmExecution(int turnsAdvanced)
        {
            var contextCombat = Contexts.sharedInstance.combat;
            DataBlockScenarioStep currentStep;
            var currentScenario = ScenarioUtility.GetCurrentScenarioAndStep(out currentStep);
            if (currentScenario == null || currentStep == null)
            {
                Debug.LogWarning("Failed to execute: no current scenario or current step");
                return;
            }

            if (currentStep.core != null && !currentStep.core.executionAllowed)
            {
                Debug.LogWarning("Failed to execute: current step " + currentStep.key + " in scenario " + currentScenario.key + " prohibits execution");
                return;
            }

            if (currentStep.transitions != null)
            {
                // Only OnExecutionStart transitions are invoked here, before the turn advances;
                // OnExecutionEnd steps pass through untouched.
                if (currentStep.transitions.transitionMode == ScenarioTransitionEvaluation.OnExecutionStart)
                {
                    var transitionState = ScenarioUtility.GetSelectedTransitionStateBased(false);
                    if (transitionState != null)
                    {
                        Debug.LogWarning("Step " + currentStep.key + " evaluates transitions on execution start and found valid transition to step " + transitionState.stepKey);
                        string nextStep = transitionState.stepKey;
                        // State keys are handed over for consumption only when the transition asks
                        // for cleanup and has at least one requirement; otherwise null is passed.
                        List<string> stateKeysToConsume = transitionState != null && transitionState.stateCleanupOnUse && transitionState.stateRequirements != null && transitionState.stateRequirements.Count > 0 ? transitionState.stateRequirements.Keys.ToList() : null;
                        ScenarioUtility.InvokeTransition(nextStep, stateKeysToConsume);
                    }
                }
            }

            // Any pending time placement is cancelled before the turn changes.
            CombatUIUtility.CancelTimePlacement();
            AudioUtility.CreateAudioEvent("ui_start");

            // The advance is clamped to 1..50: from turn 4, turnsAdvanced 0 gives 5 and 80 gives
            // 54.
            int nextTurn = contextCombat.currentTurn.i + Mathf.Clamp(turnsAdvanced, 1, 50);
            contextCombat.ReplaceCurrentTurn(nextTurn);
        }

        private void CancelExecution()
        {

        }

        public void OnExecutionStart()
        {
            // During execution the time readout replaces the main panel and the simulate button is
            // disabled.
            hideableExecuteTime.SetVisible(true, callback: null);
            hideableExecuteMain.SetVisible(false, callback: null);
            buttonSimulate.available = false;
        }

        public void OnExecutionEnd()
        {
            hideableExecuteTime.SetVisible(false, callback: null);
            hideableExecuteMain.SetVisible(true, callback: null);
            // After execution the button is re-enabled only if combat has not resolved, and the
            // turn label shows the new current turn.
            bool locked = Contexts.sharedInstance.persistent.hasCombatResolved;
            buttonSimulate.available = !locked;

            var turn = Contexts.sharedInstance.combat.currentTurn.i;
            labelTurn.text = turn.ToString();
        }

        public void OnExecutionAvailabilityChange()
        {
            bool allowed = Contexts.sharedInstance.combat.isScenarioAllowingExecution;
            // hasCombatUIMode is checked first so the mode component is read only when present.
            bool combatMode = Contexts.sharedInstance.input.hasCombatUIMode && Contexts.sharedInstance.input.combatUIMode.e == Input.Components.CombatUIModes.Unit_Selection;
            hideableExecuteLock.SetVisible(!allowed, callback: null);
            // The lock overlay shows whenever the scenario disallows execution; the button also
            // needs Unit_Selection mode.
            ins.buttonSimulate.available = allowed && combatMode;
        }

        public void RedrawTime(float timeGlobal, float timeInTurn, float timeVelocity)
        {
            // Whole seconds come from truncation and the fraction from F3 formatting with the
            // leading zero dropped: 12.3456 gives "12" and ".346".
            int globalSeconds = (int)timeGlobal;
            labelSecondsGlobal.text = globalSeconds.ToString();
            labelMillisecondsGlobal.text = (timeGlobal % 1f).ToString("F3").Substring(1, 4);

            int localSeconds = (int)timeInTurn;
            labelSeconds.text = localSeconds.ToString();
            labelMilliseconds.text = (timeInTurn % 1f).ToString("F3").Substring(1, 4);

            // Time in turn becomes the horizontal UV offset, so with a UV width of 1 the strip
            // scrolls one full width per second; top and bottom differ only in vertical offset
            // (0.666 vs 0).
            UpdateGradationTexture(textureTimeScrollTop, new Rect(timeInTurn, 0.666f, 1f, 1f));
            UpdateGradationTexture(textureTimeScrollBottom, new Rect(timeInTurn, 0f, 1f, 1f));
        }

        private void UpdateGradationTexture(UITexture texture, Rect uv)
        {
            texture.uvRect = uv;
        }

        public void OnProjectionInterpolation(float value, bool outOfBounds)
        {
            // Input is clamped to 0..1 before caching and use.
            value = Mathf.Clamp01(value);
            valueLast = value;
            outOfBoundsLast = outOfBounds;

            bool safe = CombatUIUtility.IsCombatUISafe();
            bool simulating = Contexts.sharedInstance.combat.Simulating;
            bool enabledMode = ScenarioUtility.predictionEnabled;

            // Global time shows only with prediction on, outside simulation and at a value of
            // about 0; the in-bounds warning needs a value above 0, and the out-of-bounds warning
            // needs only the out-of-bounds flag.
            hideableTimeGlobal.SetVisible(enabledMode && !simulating && UtilityMath.RoughlyEqual(value, 0f), callback: null);
            hideableWarningProjection.SetVisible(enabledMode && !outOfBounds && safe && value > 0f, callback: null);
            hideableWarningOutOfBounds.SetVisible(enabledMode && outOfBounds && safe, callback: null);

            // Visibility is updated above even when unsafe or disabled, so the panels hide; only
            // the gauge details are skipped.
            if (!safe || !enabledMode)
            {
                return;
            }

            // The gauge fills in two halves: at 0.25 fill A is 0.5, fill B 0, deco alpha 0, deco x
            // 158 and icon x 156; at 0.75 fill A is 1, fill B 0.5 and deco alpha 1.
            labelProjectionDeco.alpha = Mathf.Clamp01((value - 0.5f) * 4f);
            labelProjectionDeco.transform.localPosition = new Vector3(Mathf.Lerp(144f, 200f, value), 10f, 0f);
            spriteProjectionIcon.transform.localPosition = new Vector3(Mathf.Lerp(142f, 198f, value), 23f, 0f);
            spriteProjectionFillA.fillAmount = Mathf.Clamp01(value * 2f);
            spriteProjectionFillB.fillAmount = Mathf.Clamp01((value - 0.5f) * 2f);
            spriteProjectionLight.alpha = value;

            var colorWarning = outOfBounds ? colorWarningProjectionOutOfBounds : colorWarningProjectionNormal;
            // Colour is assigned only on change.
            if (spriteProjectionLight.color != colorWarning)
            {
                spriteProjectionLight.color = colorWarning;
            }
        }

        public void OnSelectedUnitChange(int unitPersistentID)
        {
            // Any valid persistent ID means a unit is selected; TryEntry or TryExit runs only when
            // that differs from the current entered state.
            bool entryMode = unitPersistentID != IDUtility.invalidID;

            if (entryMode != entered)
            {
                if (entryMode)
                {
                    TryEntry();
                }
                else
                {
                    TryExit();
                }
            }
        }

        public void RefreshFeatureDependentUI()
        {
            bool isCombatUIAvailable = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
            // The whole panel is switched off until the combat UI feature is unlocked.
            holderRoot.SetActive(isCombatUIAvailable);

            if (isCombatUIAvailable)
            {
                // Refreshing all since this can get out of whack because of cutscenes and other situations
                OnProjectionInterpolation(valueLast, outOfBoundsLast);

                // The boot panel shows only when the prediction feature reports unlocked with a
                // count of 0.
                bool isBootAvailable = OverworldUtility.IsFeatureUnlocked("feature_combat_prediction", out int count) && count == 0;
                ins.hideableExecutePrediction.SetVisible(isBootAvailable, callback: null);
            }
        }
    }
}
