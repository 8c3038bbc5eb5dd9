/*
 * Builds and maintains the combat overlay that lists the current scenario step and its tracked
 * states: one pooled row per visible state, then rows for displayed overworld memories. Refresh is
 * the main entry. It closes the view when combat is resolved or the step is hidden. Otherwise it
 * reads the step definition and the combat context's state values, trigger counts and scope data,
 * and fills each row's header, progress bar or segment strip, colors, description and developer
 * tooltip. Rows come from a pool that is prepared before the loops and trimmed afterwards, and the
 * summed row heights set a background height that UpdateActive eases toward every frame. Clicking
 * a row moves the camera to the state's volume, location or a matching unit, while small handlers
 * drive debug refreshes, the time label, details visibility and feature gating.
 */
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PhantomBrigade
{
    public class CIViewCombatScenarioStatus : CIView
    {
        /// <summary>
        /// Reports whether the static instance has been assigned in Awake and the application is
        /// running.
        /// </summary>
        private static bool IsSafe() => ins != null && Application.isPlaying;

        /// <summary>
        /// Static access point for the view, assigned in Awake.
        /// </summary>
        public static CIViewCombatScenarioStatus ins;

        public GameObject holderRoot;
        public UILabel labelTime;
        public CIButton buttonStateRefresh;
        public CIButton buttonTransitionRefresh;

        public UISprite spriteBackground;
        public int backgroundOffset = 48;
        public int logOffset = 120;
        /// <summary>
        /// Height the background sprite eases toward. Refresh sets it from the summed row heights
        /// and UpdateActive moves the sprite toward it each frame; it starts at 64 until the first
        /// Refresh.
        /// </summary>
        private int backgroundHeightTarget = 64;
        /// <summary>
        /// Both retreat flags are reset to false by OnScenarioSetup.
        /// </summary>
        private bool retreatPossibleLast = false;
        private bool retreatPositiveLast = false;

        private DataContainerCombatComms commsData;

        public float colorBlendMoodIdle = 0.2f;

        /// <summary>
        /// Accent color for the large header of memory rows, unless the memory's UI data names an
        /// override color.
        /// </summary>
        public Color colorMemoryHeaderNeutral;

        /// <summary>
        /// Idle colors are the default for every state row and the fixed colors of memory rows; the
        /// mood pairs below replace them or blend into them depending on state progress.
        /// </summary>
        public Color colorStateIdleForeground;
        public Color colorStateIdleBackground;

        /// <summary>
        /// Used for states with a mood of -2 or lower.
        /// </summary>
        public Color colorStateCriticalForeground;
        public Color colorStateCriticalBackground;

        /// <summary>
        /// Used for mood -1, and for retreat rows when retreat is not positive.
        /// </summary>
        public Color colorStateNegativeForeground;
        public Color colorStateNegativeBackground;

        /// <summary>
        /// Used for mood 0.
        /// </summary>
        public Color colorStateNeutralForeground;
        public Color colorStateNeutralBackground;

        /// <summary>
        /// Used for mood 1 or higher, and for retreat rows when retreat is positive.
        /// </summary>
        public Color colorStatePositiveForeground;
        public Color colorStatePositiveBackground;

        public UIHideable hideableDetails;
        public CIButton buttonDevInfo;
        public CIButton buttonToggle;
        public UILabel labelStepHeader;
        public UILabel labelStepDesc;
        public Transform groupHolder;
        public CIHelperScenarioState groupPrefab;
        /// <summary>
        /// Rows activated during the current Refresh, in display order. The list is cleared at the
        /// start of each pass and is used to find the row the fill animation targets.
        /// </summary>
        private List<CIHelperScenarioState> groupInstances = new List<CIHelperScenarioState>();
        /// <summary>
        /// Every row created so far; rows a pass does not reuse are passed to
        /// HideUnusedPoolInstances at the end of that pass.
        /// </summary>
        private List<CIHelperScenarioState> groupPool = new List<CIHelperScenarioState>();

        /// <summary>
        /// Scratch builders reused across calls, so each is cleared before a new text is built: sb
        /// for row headers and descriptions, sbDevRoot for the root developer tooltip, sbDevBlock
        /// for each row's developer tooltip.
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        private StringBuilder sbDevRoot = new StringBuilder();
        private StringBuilder sbDevBlock = new StringBuilder();

        /// <summary>
        /// Target of the segment fill tween: which row in groupInstances, which sprite in its
        /// segment strip, and the width range that sprite grows through. The fields are shared by
        /// all rows, so the last row in a pass that starts a tween decides what every running tween
        /// resizes.
        /// </summary>
        public int fillAnimationInstanceIndex;
        public int fillAnimationSpriteIndex;
        public Vector2Int fillAnimationSpriteRange = new Vector2Int(0, 32);

        protected override void Awake()
        {
            base.Awake();
            // Publishes this view as the static instance checked by IsSafe.
            ins = this;
        }

        protected override void Start()
        {
            base.Start();
            // The two refresh buttons are debug controls; ApplyDeveloperMode sets their visibility
            // from the debug flag.
            buttonStateRefresh.callbackOnClick = new UICallback(OnStateRefresh);
            buttonTransitionRefresh.callbackOnClick = new UICallback(OnTransitionRefresh);
            ApplyDeveloperMode();
            buttonToggle.callbackOnClick = new UICallback(OnVisibilityToggle);
        }

        /// <summary>
        /// Shows or hides the debug buttons and the time label according to the combat scenario
        /// debug flag, then rebuilds the rows without animation.
        /// </summary>
        public void ApplyDeveloperMode()
        {
            // Nothing happens outside play mode, and nothing happens while the game state is
            // combat.
            if (!Application.isPlaying || IDUtility.IsGameState("combat"))
                return;

            bool debugMode = DataShortcuts.debug.combatScenarioInfo;
            buttonStateRefresh.gameObject.SetActive(debugMode);
            buttonTransitionRefresh.gameObject.SetActive(debugMode);
            labelTime.gameObject.SetActive(debugMode);
            Refresh(false);
        }

        public override void TryEntry()
        {
            base.TryEntry();
        }

        protected override void UpdateInactive() { }

        /// <summary>
        /// Eases the background height toward the target computed by Refresh, once per active
        /// frame. The smoothed value is rounded because sprite heights are integers.
        /// </summary>
        protected override void UpdateActive()
        {
            int backgroundHeight = spriteBackground.height;
            if (backgroundHeight != backgroundHeightTarget)
            {
                float backgroundHeightSmoothed = UtilityEasing.SmoothOverTime(backgroundHeight, backgroundHeightTarget, 0.1f);
                spriteBackground.height = Mathf.RoundToInt(backgroundHeightSmoothed);
            }
        }

        private List<DataBlockScenarioTransitionStateBased> transitionsSorted = new List<DataBlockScenarioTransitionStateBased>();

        /// <summary>
        /// Tween update callback. The value runs from 0 to 1 and is mapped onto the stored width
        /// range, so a range of 0..58 at value 0.5 gives 29 px. The height stays at the 8 px used
        /// when segments are created.
        /// </summary>
        private void UpdateFillAnimation(float value)
        {
            // A later Refresh can rebuild fewer rows and leave the stored index past the end of
            // the list, so an invalid index ends the update.
            if (!fillAnimationInstanceIndex.IsValidIndex(groupInstances))
                return;

            var spriteCollection = groupInstances[fillAnimationInstanceIndex].spriteCollectionFillForeground;
            float width = Mathf.Lerp(fillAnimationSpriteRange.x, fillAnimationSpriteRange.y, value);
            spriteCollection.SetSize(fillAnimationSpriteIndex, new Vector2(width, 8f));
        }

        /// <summary>
        /// Rebuilds the whole panel from the current scenario step in this order: exit checks,
        /// developer root summary, one row per visible state, memory rows, then background height
        /// and pool cleanup.
        /// </summary>
        public void Refresh(bool animate = false)
        {
            // When combat is already resolved, the view is closed and nothing is rebuilt.
            bool retreatPossibleNewValue = ScenarioUtility.IsCombatResolved();
            if (retreatPossibleNewValue)
            {
                TryExit(null);
                return;
            }

            // The step comes back through the out parameter, and start info is looked up only when
            // a step exists.
            DataContainerScenario scenarioRoot = ScenarioUtility.GetCurrentScenarioAndStep(out DataBlockScenarioStep stepData);
            var stepStartInfo = stepData != null ? ScenarioUtility.GetStepStartInfo(stepData.key) : null;
            // A missing scenario, step or core block, or a step marked invisible, closes the view.
            if (scenarioRoot == null || stepData == null || stepData.core == null || !stepData.core.visible)
            {
                TryExit(null);
                return;
            }

            var combat = Contexts.sharedInstance.combat;
            // Entry is attempted only if the view is closed, the persistent resolved flag is not
            // set and the combat end view is not entered.
            if (!entered)
            {
                bool atBadEntryPoint = Contexts.sharedInstance.persistent.hasCombatResolved || CIViewCombatEnd.ins.IsEntered();
                if (!atBadEntryPoint)
                    TryEntry();
            }

            // Indirect participants are fetched once here and matched per row further down to
            // append a source line.
            var indirectParticipants = ScenarioUtility.GetIndirectParticipants();
            bool indirectParticipantsPresent = indirectParticipants != null && indirectParticipants.Count > 0;

            bool developerMode = DataShortcuts.debug.developerMode;

            // Prepare values for use in the main UI loop
            var statesProc = scenarioRoot.statesProc;
            // Per-state runtime data from the combat context, all keyed by state key: scope
            // metadata, current boolean value and trigger count. Display order comes from the
            // scenario's sorted key list.
            var stateScopeData = combat.scenarioStateScope.s;
            var stateValues = combat.scenarioStateValues.s;
            var triggerCounts = combat.scenarioStateTriggerCounts.s;
            var displayKeysSorted = scenarioRoot.stateKeysSortedDisplay;

            // Set dev info for root
            bool showDevInfo = developerMode;
            // The root developer tooltip is rebuilt only in developer mode; its totals are
            // appended after both row loops.
            buttonDevInfo.gameObject.SetActive(showDevInfo);
            if (showDevInfo)
            {
                sbDevRoot.Clear();

                sbDevRoot.Append("[aa]Scenario:[ff]\n");
                sbDevRoot.Append(scenarioRoot.key);

                var currentArea = ScenarioUtility.GetCurrentArea();
                sbDevRoot.Append("\n\n[aa]Area:[ff]\n");
                sbDevRoot.Append(currentArea.key);

                var combatModifiers = ScenarioUtility.GetCombatModifiers();
                // The null-conditional comparison is false for a null list, so the section is
                // skipped for both null and empty lists.
                if (combatModifiers?.Count > 0)
                {
                    sbDevRoot.Append("\n\n[aa]Modifiers:[ff]");
                    foreach (string entry in combatModifiers)
                    {
                        sbDevRoot.Append("\n- ");
                        sbDevRoot.Append(entry);
                    }
                }

                // The step start time is printed with at most two decimals, so 12.0 prints as 12
                // and 12.5 as 12.5.
                if (stepStartInfo != null)
                {
                    float stepStartTime = stepStartInfo.startTime;
                    int stepStartTurn = stepStartInfo.startTurn;
                    sbDevRoot.Append("[aa]\n\nStep & start turn/time:[ff]\n");
                    sbDevRoot.Append(stepData.key);
                    sbDevRoot.Append(" (");
                    sbDevRoot.Append(stepStartTurn);
                    sbDevRoot.Append(" / ");
                    sbDevRoot.Append(stepStartTime.ToString("0.##"));
                    sbDevRoot.Append("s)");
                }
                else
                {
                    sbDevRoot.Append("[aa]\n\nStep & start turn/time:[ff]\nUnknown");
                }

                // Unlike the row loop, this list does not check the state's visible flag, so
                // hidden states appear in the tooltip as well. The glyph shows the current value
                // and, for states with reactions, the trigger count against the limit.
                foreach (string key in displayKeysSorted)
                {
                    // Component scope metadata won't exist if the state is completed+locked
                    bool scopeDataFound = stateScopeData.TryGetValue(key, out var scopeStateData);
                    if (!scopeDataFound)
                        continue;

                    bool dataStateFound = statesProc.TryGetValue(key, out var stateData);
                    if (!dataStateFound || stateData == null)
                        continue;

                    bool value = stateValues[key];

                    sbDevRoot.Append("\n- ");
                    sbDevRoot.Append(value ? "▣ " : "☐ ");
                    sbDevRoot.Append(key);
                    if (stateData.reactions != null)
                    {
                        // A state with no recorded triggers counts as 0.
                        int triggerCount = triggerCounts.ContainsKey(key) ? triggerCounts[key] : 0;
                        sbDevRoot.Append(" (");
                        sbDevRoot.Append(triggerCount);
                        sbDevRoot.Append(" / ");
                        sbDevRoot.Append(stateData.reactions.triggerLimit);
                        sbDevRoot.Append(")");
                    }
                }
            }

            // Set header & desc for current scenario step
            labelStepHeader.text = !string.IsNullOrEmpty(stepData.core.textHeader) ? stepData.core.textHeader : "—";
            // Empty texts fall back to a dash, here and for the step header.
            labelStepDesc.text = !string.IsNullOrEmpty(stepData.core.textDesc) ? stepData.core.textDesc : "—";
            // State rows start below the description: 56 px for the header area, then the
            // description height, then a 24 px gap. A 40 px description puts the holder at -120.
            groupHolder.localPosition = new Vector3(0f, -56f - labelStepDesc.height - 24f, 0f);

            // bgOffset accumulates each row's full height and doubles as the next row's downward
            // offset; groupCount numbers the rows for their object names.
            int bgOffset = 0;
            int groupCount = 0;
            groupInstances.Clear();
            // Pool iteration must be prepared before any ActivateGroup call. The used count these
            // refs accumulate is what HideUnusedPoolInstances receives at the end.
            UIHelper.PrepareForPoolIteration(ref groupPool, out int poolSizeLast, out int poolInstanceIndex, out int poolInstancesUsed);
            foreach (string displayKey in displayKeysSorted)
            {
                // Component scope metadata won't exist if the state is completed+locked
                bool scopeDataFound = stateScopeData.TryGetValue(displayKey, out var scopeStateData);
                if (!scopeDataFound)
                    continue;

                bool dataStateFound = statesProc.TryGetValue(displayKey, out var stateData);
                // Only states flagged visible get a row.
                if (!dataStateFound || stateData == null || !stateData.visible)
                    continue;

                bool value = stateValues[displayKey];
                // triggerCount is counted only for states with reactions, while
                // currentTriggerCount is read regardless, for the header and the arrival lookup.
                int triggerCount = stateData.reactions != null && triggerCounts.ContainsKey(displayKey) ? triggerCounts[displayKey] : 0;
                // Completion rule. With reactions, the state counts as complete once its trigger
                // count equals the limit: with a limit of 3, a count of 3 qualifies and a count of
                // 2 does not, whatever the value. Without reactions, the current value decides.
                bool stageChange = stateData.reactions != null ? triggerCount == stateData.reactions.triggerLimit : value;
                int currentTriggerCount = triggerCounts.ContainsKey(displayKey) ? triggerCounts[displayKey] : 0;
                // The next activation number, used below to look up units arriving on that
                // activation. After 1 trigger it looks up activation 2.
                int expectedCountAfterTrigger = currentTriggerCount + 1;

                // Each row starts with idle colors. The mood colors chosen below are applied on
                // completion, blended in through UI intensities, or replaced by fixed positive or
                // negative colors for retreat rows.
                Color colorForeground = colorStateIdleForeground;
                Color colorBackground = colorStateIdleBackground;

                Color stateMoodColorForeground = colorForeground;
                Color stateMoodColorBackground = colorBackground;

                // Mood maps to a color pair: -2 or lower is critical, -1 negative, 0 neutral, and
                // 1 or higher positive.
                if (stateData.mood <= -2)
                {
                    stateMoodColorForeground = colorStateCriticalForeground;
                    stateMoodColorBackground = colorStateCriticalBackground;
                }
                else if (stateData.mood == -1)
                {
                    stateMoodColorForeground = colorStateNegativeForeground;
                    stateMoodColorBackground = colorStateNegativeBackground;
                }
                else if (stateData.mood == 0)
                {
                    stateMoodColorForeground = colorStateNeutralForeground;
                    stateMoodColorBackground = colorStateNeutralBackground;
                }
                else
                {
                    stateMoodColorForeground = colorStatePositiveForeground;
                    stateMoodColorBackground = colorStatePositiveBackground;
                }

                string stateTextName = stateData.textName;
                string stateTextDesc = stateData.textDesc;

                // Completion texts replace the name and the description independently, each only
                // when its key is set.
                if (stageChange && stateData.textOnCompletion != null)
                {
                    if (!string.IsNullOrEmpty(stateData.textOnCompletion.textNameKey))
                        stateTextName = Txt.Get("scenario_states_shared", stateData.textOnCompletion.textNameKey);
                    if (!string.IsNullOrEmpty(stateData.textOnCompletion.textDescKey))
                        stateTextDesc = Txt.Get("scenario_states_shared", stateData.textOnCompletion.textDescKey);
                }

                // Retreat rows ignore mood and completion: their text and colors depend only on
                // whether retreat is currently positive.
                if (stateData.locationRetreat != null)
                {
                    bool retreatPossible = ScenarioUtility.IsRetreatAvailable(out string summary, out bool retreatPositive);
                    string headerTextKey = null;
                    string descTextKey = null;
                    if (retreatPositive)
                    {
                        headerTextKey = "retreat_possible_positive_header";
                        descTextKey = "retreat_possible_positive_text";
                        colorForeground = colorStatePositiveForeground;
                        colorBackground = colorStatePositiveBackground;
                    }
                    else
                    {
                        headerTextKey = "retreat_possible_negative_header";
                        descTextKey = "retreat_possible_negative_text";
                        colorForeground = colorStateNegativeForeground;
                        colorBackground = colorStateNegativeBackground;
                    }

                    stateTextName = DataManagerText.GetText("scenario_states_shared", headerTextKey);
                    stateTextDesc = DataManagerText.GetText("scenario_states_shared", descTextKey);
                }
                else if (stageChange)
                {
                    colorForeground = stateMoodColorForeground;
                    colorBackground = stateMoodColorBackground;
                }

                // The per-row developer tooltip starts here, and the progress branches below
                // append their own sections to it.
                if (developerMode)
                {
                    sbDevBlock.Clear();

                    sbDevBlock.Append("[aa]Key:[ff]\n");
                    sbDevBlock.Append(displayKey);

                    sbDevBlock.Append("\n\n[aa]Value:[ff]\n");
                    sbDevBlock.Append(value);

                    if (stateData.reactions != null)
                    {
                        sbDevBlock.Append("\n\n[aa]Trigger value / count / limit:[ff]\n");
                        sbDevBlock.Append(stateData.reactions.expectedValue);
                        sbDevBlock.Append(" / ");
                        sbDevBlock.Append(currentTriggerCount);
                        sbDevBlock.Append(" / ");
                        sbDevBlock.Append(stateData.reactions.triggerLimit);
                    }
                }

                var instance = ActivateGroup(groupHolder, poolSizeLast, bgOffset, ref poolInstanceIndex, ref poolInstancesUsed, ref groupCount);
                // The pooled row may still run a fill tween from an earlier pass, so that tween is
                // cancelled before the row is reused.
                LeanTween.cancelIfTweening(instance.gameObject);
                // The state key is passed to OnStateClick as the callback argument.
                instance.button.callbackOnClick = new UICallback(OnStateClick, displayKey);

                // Progress defaults to nothing shown. The branches below run in the order
                // triggers, turns, volume, memory, and each can overwrite what earlier ones set,
                // so for a state with several checks the last matching branch decides the fill
                // values.
                bool headerInUse = false;
                bool fillInUse = false;
                float fillRatio = 0f;
                int fillValue = 0;
                int fillValueMax = 0;
                int headerValue = 0;
                int headerValueMax = 0;
                string fillIconNameSuffix = null;
                string headerText = null;
                bool headerForProgressBar = true;
                // progressLimitHidden drops the slash and the maximum from the numeric header.
                if (stateData.ui != null && stateData.ui.progressLimitHidden)
                    headerForProgressBar = false;

                // Trigger progress applies only to limits above 1. The header shows the count
                // against the limit until completion and the imminent text after it, and this text
                // later overrides the numeric header.
                if (stateData.reactions != null && stateData.reactions.triggerLimit > 1)
                {
                    sb.Clear();
                    if (!stageChange)
                    {
                        sb.Append("[99]");
                        sb.Append(Txt.Get("ui_combat", "scenario_pings_left"));
                        sb.Append(": [ff]");
                        sb.Append(currentTriggerCount);
                        sb.Append("[99] / ");
                        sb.Append(stateData.reactions.triggerLimit);
                    }
                    else
                    {
                        sb.Append(Txt.Get("ui_combat", "scenario_imminent"));
                    }
                    headerText = sb.ToString();
                    headerInUse = true;
                    fillInUse = true;
                    // A limit of 4 with 1 trigger gives a ratio of 0.25 and a fill of 1 of 4.
                    fillRatio = Mathf.Clamp01((float)currentTriggerCount / stateData.reactions.triggerLimit);
                    fillValue = currentTriggerCount;
                    fillValueMax = stateData.reactions.triggerLimit;
                }
                if (stateData.turn != null)
                {
                    var checkMode = stateData.turn.check;
                    // Only checks that are met at or after a turn get a countdown; other modes
                    // show no turn progress.
                    if (checkMode == IntCheckMode.Equal || checkMode == IntCheckMode.GreaterEqual || checkMode == IntCheckMode.Greater)
                    {
                        // Turn value check -> state progress
                        int turnCurrent = combat.currentTurn.i;
                        // Relative checks count from the turn the state entered scope. Example:
                        // entered on turn 3, now turn 5, relative target 4 with GreaterEqual gives
                        // checked 2, 2 turns left, total 4, ratio 0.5 and fill 2 of 4. With
                        // Greater one more turn is needed, which gives 3 left, ratio 0.25 and fill
                        // 1 of 4.
                        int turnCurrentRelative = turnCurrent - scopeStateData.entryTurn;
                        int turnCheckValue = stateData.turn.relative ? turnCurrentRelative : turnCurrent;
                        int referencedValue = stateData.turn.value;
                        int turnsLeft = referencedValue - turnCheckValue;
                        if (checkMode == IntCheckMode.Greater)
                            turnsLeft += 1;
                        // For absolute checks the total spans from the entry turn to the target,
                        // so entry 3 and target 10 give 7. The minimum of 1 keeps the division
                        // valid when the target equals the entry turn.
                        int turnsTotalMax = Mathf.Max(1, stateData.turn.relative ? referencedValue : referencedValue - scopeStateData.entryTurn);
                        float progressRatio = 1f - Mathf.Clamp01((float)turnsLeft / turnsTotalMax);

                        // While turns remain, the header shows turns left without a maximum. Once
                        // none remain, the header values stay as earlier branches left them.
                        if (turnsLeft > 0)
                        {
                            headerValue = turnsLeft;
                            headerValueMax = turnsTotalMax;
                            headerForProgressBar = false;
                        }

                        headerInUse = true;
                        fillInUse = true;
                        fillRatio = progressRatio;
                        // Elapsed turns. turnsLeft is capped at the total, so the value never
                        // drops below 0; overshoot past the total is clamped later, when the fill
                        // is drawn.
                        fillValue = turnsTotalMax - Mathf.Min(turnsTotalMax, turnsLeft);
                        fillValueMax = turnsTotalMax;
                        fillIconNameSuffix = DataShortcuts.ui.iconStateProgressTime;

                        if (developerMode)
                        {
                            sbDevBlock.Append("\n\n[aa]Turn check:[ff]");
                            sbDevBlock.Append("\n- ");
                            sbDevBlock.Append(stateData.turn.relative ? "Relative" : "Absolute");
                            sbDevBlock.Append("\n- ");
                            sbDevBlock.Append(stateData.turn.check);
                            sbDevBlock.Append("\n- Current: ");
                            sbDevBlock.Append(turnCurrent);
                            sbDevBlock.Append("\n- Checked: ");
                            sbDevBlock.Append(turnCheckValue);
                            sbDevBlock.Append("\n- Referenced: ");
                            sbDevBlock.Append(referencedValue);
                            sbDevBlock.Append("\n- Remaining: ");
                            sbDevBlock.Append(turnsLeft);
                        }
                    }
                }
                if (stateData.volume != null)
                {
                    // Destruction and/or integrity check -> progress
                    ScenarioUtility.GetVolumeState(displayKey, out float integrity, out int destroyedPoints, out int destructiblePoints);
                    // integrity drives the bar unless a segment maximum is set, in which case the
                    // ratio is recomputed from points further down.
                    sb.Clear();
                    headerInUse = true;
                    fillInUse = true;
                    fillRatio = integrity;
                    fillIconNameSuffix = DataShortcuts.ui.iconStateProgressDestruction;
                    if (stateData.volume.destructions != null)
                    {
                        var intCheck = stateData.volume.destructions;

                        fillValue = destroyedPoints;
                        // The destruction target is capped at the points available: a target of 30
                        // with 20 destructible points gives a maximum of 20.
                        fillValueMax = Mathf.Clamp(intCheck.value, 0, destructiblePoints);
                        headerValue = fillValue;
                        headerValueMax = fillValueMax;
                    }
                    else if (stateData.volume.integrity != null)
                    {
                        var floatCheck = stateData.volume.integrity;

                        // Points needed to reach the integrity threshold, rounded up: a threshold
                        // of 0.75 with 20 points gives ceil(0.25 × 20) = 5.
                        int pointsRemaining = Mathf.CeilToInt((1f - Mathf.Clamp01(floatCheck.value)) * destructiblePoints);
                        fillValue = destroyedPoints;
                        fillValueMax = Mathf.Clamp(pointsRemaining, 0, destructiblePoints);
                        headerValue = fillValue;
                        headerValueMax = fillValueMax;
                    }
                    else
                    {
                        // With no check, the header counts remaining points, so 6 of 20 destroyed
                        // shows 14 / 20. fillValueMax keeps any earlier value, and without one the
                        // bar uses the integrity ratio.
                        int pointsRemaining = destructiblePoints - destroyedPoints;
                        headerValue = pointsRemaining;
                        headerValueMax = destructiblePoints;
                    }

                    if (developerMode)
                    {
                        // Developer only: shows the volume key bound to this state, or nothing
                        // when there is none.
                        var stateVolumeData = combat.hasScenarioStateVolume ? combat.scenarioStateVolume.s : null;
                        string key = stateVolumeData != null && stateVolumeData.ContainsKey(displayKey) ? stateVolumeData[displayKey] : null;
                        sbDevBlock.Append("\n\n[aa]Volume:[ff]");
                        sbDevBlock.Append("\n- Key: ");
                        sbDevBlock.Append(key);
                        sbDevBlock.Append("\n- Integrity: ");
                        sbDevBlock.Append(integrity);
                        sbDevBlock.Append("\n- Destroyed points: ");
                        sbDevBlock.Append(destroyedPoints);
                        sbDevBlock.Append("\n- Destructible points: ");
                        sbDevBlock.Append(destructiblePoints);

                        if (stateData.volume.destructions != null)
                        {
                            sbDevBlock.Append("\n- Destructions check: ");
                            sbDevBlock.Append(stateData.volume.destructions);
                        }
                        else if (stateData.volume.integrity != null)
                        {
                            sbDevBlock.Append("\n- Integrity check: ");
                            sbDevBlock.Append(stateData.volume.integrity);
                        }
                    }
                }
                if (stateData.location != null)
                {
                    if (developerMode)
                    {
                        // Location states add only their key to the tooltip here; the location
                        // icon is set further down.
                        var stateLocationData = combat.hasScenarioStateLocations ? combat.scenarioStateLocations.s : null;
                        string key = stateLocationData != null && stateLocationData.ContainsKey(displayKey) ? stateLocationData[displayKey] : null;
                        sbDevBlock.Append("\n\n[aa]Location:[ff]");
                        sbDevBlock.Append("\n- Key: ");
                        sbDevBlock.Append(key);
                    }
                }
                if (stateData.memoryBase != null)
                {
                    if (stateData.memoryBase.checks != null)
                    {
                        var overworldEntity = IDUtility.playerBasePersistent;
                        // Only the first check with an Equal, GreaterEqual or Greater mode
                        // configures the bar. Other modes are skipped, and the loop breaks after
                        // the first match.
                        foreach (var overworldMemoryTest in stateData.memoryBase.checks)
                        {
                            bool valueCheckFoundMatchingMode = false;
                            if (overworldMemoryTest.valueCheck == MemoryValueCheckMode.Equal)
                                valueCheckFoundMatchingMode = true;
                            else if (overworldMemoryTest.valueCheck == MemoryValueCheckMode.GreaterEqual)
                                valueCheckFoundMatchingMode = true;
                            else if (overworldMemoryTest.valueCheck == MemoryValueCheckMode.Greater)
                                valueCheckFoundMatchingMode = true;

                            if (!valueCheckFoundMatchingMode)
                                continue;

                            bool memoryFound = OverworldUtility.TryGetMemoryRounded(overworldEntity, overworldMemoryTest.key, out int memoryRoundedValue);
                            // The threshold is rounded to an integer and can be raised by a second
                            // memory value, so 3 plus a stored 2 gives 5.
                            int valueChecked = Mathf.RoundToInt(overworldMemoryTest.value);

                            if (overworldMemoryTest.valueFromMemory)
                            {
                                bool memoryCheckFound = OverworldUtility.TryGetMemoryRounded(overworldEntity, overworldMemoryTest.valueFromMemoryKey, out int memoryCheckRoundedValue);
                                valueChecked += memoryCheckRoundedValue;
                            }

                            headerInUse = true;
                            fillInUse = true;
                            fillRatio = 0f;
                            fillValueMax = valueChecked;
                            // Greater needs one more than the threshold, so a threshold of 3 shows
                            // a maximum of 4. An Equal check against 0 gets a fixed maximum of 10.
                            if (overworldMemoryTest.valueCheck == MemoryValueCheckMode.Greater)
                                fillValueMax += 1;

                            if (overworldMemoryTest.valueCheck == MemoryValueCheckMode.Equal)
                            {
                                if (overworldMemoryTest.value == 0f)
                                    fillValueMax = 10;
                            }

                            // UI data can replace the maximum: a fixed override takes priority,
                            // otherwise a memory value is used if that memory exists.
                            if (stateData.ui != null)
                            {
                                if (stateData.ui.progressLimitOverride != null)
                                {
                                    fillValueMax = stateData.ui.progressLimitOverride.i;
                                }
                                else if (!string.IsNullOrEmpty(stateData.ui.progressLimitMemory))
                                {
                                    bool valueFound = OverworldUtility.TryGetMemoryRounded(overworldEntity, stateData.ui.progressLimitMemory, out int valueFromMemory);
                                    if (valueFound)
                                        fillValueMax = valueFromMemory;
                                }
                            }

                            // The current memory value is clamped into 0..max, so 7 with a max of
                            // 5 shows 5 / 5.
                            fillValue = Mathf.Clamp(memoryRoundedValue, 0, fillValueMax);
                            headerValue = fillValue;
                            headerValueMax = fillValueMax;

                            break;
                        }
                    }
                }

                if (stateData.ui != null)
                {
                    if (!string.IsNullOrEmpty(stateData.ui.progressSuffixSprite))
                    {
                        fillIconNameSuffix = stateData.ui.progressSuffixSprite;
                    }
                    // progressHiddenAtZero hides the header while its value is 0. A custom
                    // progress sprite replaces the icon chosen by the turn or volume branch.
                    if (stateData.ui.progressHiddenAtZero && headerValue == 0)
                    {
                        headerInUse = false;
                    }
                }

                // A header without a maximum is not shown. The trigger branch sets no maximum, so
                // its text appears only when a later branch supplies one.
                if (headerInUse && headerValueMax == 0)
                {
                    headerInUse = false;
                }

                // Header format is the value, then ' / max' when allowed, then the icon. A trigger
                // header text built earlier replaces this string.
                if (headerInUse)
                {
                    sb.Clear();
                    sb.Append(headerValue);
                    if (headerForProgressBar)
                    {
                        sb.Append("[99] / ");
                        sb.Append(headerValueMax);
                    }
                    if (!string.IsNullOrEmpty(fillIconNameSuffix))
                    {
                        sb.Append(" [66][sp=");
                        sb.Append(fillIconNameSuffix);
                        sb.Append("]");
                    }
                    string newHeaderText = sb.ToString();
                    if (!string.IsNullOrEmpty(headerText))
                    {
                        newHeaderText = headerText;
                    }
                    instance.labelHeaderSmall.text = newHeaderText;
                }
                // The large header is reserved for memory rows.
                instance.labelHeaderLarge.gameObject.SetActive(false);
                instance.labelHeaderSmall.gameObject.SetActive(headerInUse);

                // Without a progress bar, moodIntensityNormal blends a fixed share of the mood
                // color into the row color, so 0.5 lands halfway.
                if (stateData.ui != null)
                {
                    if (stateData.ui.moodIntensityNormal != null)
                    {
                        if (!fillInUse)
                        {
                            float t = Mathf.Clamp01(stateData.ui.moodIntensityNormal.f);
                            colorForeground = Color.Lerp(colorForeground, stateMoodColorForeground, t);
                            colorBackground = Color.Lerp(colorBackground, stateMoodColorBackground, t);
                        }
                    }
                }

                if (fillInUse)
                {
                    // Segments are drawn when a maximum exists and is below 50, and the ratio is
                    // then recomputed as value over maximum. A maximum of 50 or more, or none at
                    // all, uses a single fill sprite.
                    bool fillMultiSegment = fillValueMax > 0;
                    if (fillMultiSegment)
                    {
                        fillRatio = Mathf.Clamp01((float)fillValue / fillValueMax);
                        if (fillValueMax >= 50)
                            fillMultiSegment = false;
                    }

                    if (stateData.ui != null)
                    {
                        if (stateData.ui.moodIntensityProgress != null)
                        {
                            // moodIntensityProgress blends in proportion to progress: an intensity
                            // of 0.5 at ratio 0.6 blends 30% toward the mood color.
                            float t = Mathf.Clamp01(stateData.ui.moodIntensityProgress.f) * fillRatio;
                            colorForeground = Color.Lerp(colorForeground, stateMoodColorForeground, t);
                            colorBackground = Color.Lerp(colorBackground, stateMoodColorBackground, t);
                        }
                        // Inversion runs after the mood blend, so the blend follows uninverted
                        // progress. It flips both bar and segment count: ratio 0.3 becomes 0.7,
                        // and 2 of 5 segments becomes 3.
                        if (stateData.ui.progressInverted)
                        {
                            fillRatio = 1f - fillRatio;
                            if (fillMultiSegment)
                                fillValue = fillValueMax - fillValue;
                        }
                    }

                    // The bar takes the description width, minus the small header and a 12 px gap
                    // when the header is shown.
                    int fillWidth = instance.labelDesc.width;
                    if (headerInUse)
                        fillWidth -= instance.labelHeaderSmall.width + 12;

                    instance.spriteFillBackground.gameObject.SetActive(true);
                    instance.spriteFillBackground.width = fillWidth;

                    instance.spriteFillForeground.gameObject.SetActive(!fillMultiSegment);
                    instance.spriteCollectionFillForeground.gameObject.SetActive(fillMultiSegment);
                    if (!fillMultiSegment)
                    {
                        instance.spriteFillForeground.width = fillWidth - 4;
                        instance.spriteFillForeground.fillAmount = fillRatio;
                        if (developerMode)
                        {
                            sbDevBlock.Append("\n- Progress: ");
                            sbDevBlock.Append(fillRatio);
                            sbDevBlock.Append("\n- Segments (unused): ");
                            sbDevBlock.Append(fillValue);
                            sbDevBlock.Append(" / ");
                            sbDevBlock.Append(fillValueMax);
                        }
                    }
                    else
                    {
                        instance.spriteCollectionFillForeground.width = fillWidth - 4;
                        instance.spriteCollectionFillForeground.Clear();
                        fillValue = Mathf.Min(fillValue, fillValueMax);
                        int fillStepBasis = instance.spriteCollectionFillForeground.width + 2; // 2px "width" room for 1px of gap margins on each side
                        // Each segment gets an equal rounded step, minus a 2 px gap. A 300 px
                        // strip gives a basis of 302, and 5 segments then give a step of 60 with
                        // 58 px segments at 0, 60, 120, 180 and 240.
                        int fillStep = Mathf.RoundToInt((float)fillStepBasis / fillValueMax);
                        int fillSegmentWidth = fillStep - 2;
                        Color fillColorFilled = colorForeground;
                        // Unfilled segments use the foreground color at quarter alpha.
                        Color fillColorEmpty = colorForeground.WithAlpha(0.25f);
                        if (developerMode)
                        {
                            sbDevBlock.Append("\n\n[aa]Segmentation:[ff]");
                            sbDevBlock.Append("\n- Step basis: ");
                            sbDevBlock.Append(fillStepBasis);
                            sbDevBlock.Append("\n- Step: ");
                            sbDevBlock.Append(fillStep);
                            sbDevBlock.Append("\n- Segment width: ");
                            sbDevBlock.Append(fillSegmentWidth);
                            sbDevBlock.Append("\n- Segments: ");
                            sbDevBlock.Append(fillValue);
                            sbDevBlock.Append(" / ");
                            sbDevBlock.Append(fillValueMax);
                        }
                        for (int i = 0; i < fillValueMax; i++)
                        {
                            Color fillColor = i < fillValue ? fillColorFilled : fillColorEmpty;
                            // Segments whose start falls past the basis after rounding are not
                            // added.
                            if (i * fillStep <= fillStepBasis)
                            {
                                instance.spriteCollectionFillForeground.AddSprite(i, "rect_fill", new Vector2(i * fillStep, 0f), fillSegmentWidth, 8f, fillColor, new Vector2(0f, 1f));
                            }
                        }

                        // The last filled segment is animated from zero to full width over 2
                        // seconds of unscaled time. The shared animation fields are pointed at
                        // this row and segment before the tween starts.
                        if (fillValue > 0)
                        {
                            fillAnimationInstanceIndex = groupInstances.IndexOf(instance);
                            fillAnimationSpriteIndex = fillValue - 1;
                            fillAnimationSpriteRange = new Vector2Int(0, fillSegmentWidth);
                            var tween = LeanTween.value(instance.gameObject, 0f, 1f, 2f);
                            tween.setEase(LeanTweenType.easeInOutCubic);
                            tween.setIgnoreTimeScale(true);
                            tween.setOnUpdate(UpdateFillAnimation);
                        }
                    }
                }
                else
                {
                    // Without progress, all three fill sprites are hidden.
                    instance.spriteFillBackground.gameObject.SetActive(false);
                    instance.spriteFillForeground.gameObject.SetActive(false);
                    instance.spriteCollectionFillForeground.gameObject.SetActive(false);
                }

                // Rows with a header or bar reserve 40 px above the description, and plain rows 16
                // px.
                int groupHeight = headerInUse || fillInUse ? 40 : 16;
                instance.labelDesc.transform.localPosition = new Vector3(-24f, -groupHeight, 0f);

                sb.Clear();
                bool stateTextPresent = false;
                if (!string.IsNullOrEmpty(stateTextName))
                {
                    sb.Append(stateTextName);
                    stateTextPresent = true;
                }
                if (!string.IsNullOrEmpty(stateTextDesc))
                {
                    sb.Append("\n[aa]");
                    sb.Append(stateTextDesc);
                    sb.Append("[ff]");
                    stateTextPresent = true;
                }
                // A state with neither name nor description shows a question mark.
                if (!stateTextPresent)
                {
                    sb.Append("?");
                }

                // Units expected on this state's next activation are summed across all their
                // slots, and one square is appended per unit after the count.
                var unitsPerStateActivation = combat.scenarioUnitLookupStates.statesToActivationsToSlots;
                var activationSlotData = unitsPerStateActivation.ContainsKey(displayKey) ? unitsPerStateActivation[displayKey] : null;
                var activationEntry = activationSlotData != null && activationSlotData.ContainsKey(expectedCountAfterTrigger) ? activationSlotData[expectedCountAfterTrigger] : null;
                var activationSlotCountSorted = activationEntry?.slotData;
                if (activationSlotCountSorted != null)
                {
                    int arrivingSlotCount = activationSlotCountSorted.Count;
                    int arrivingUnitCount = 0;
                    foreach (var kvp in activationSlotCountSorted)
                    {
                        arrivingUnitCount += kvp.Value.Count;
                    }
                    sb.Append("\n\n[aa]");
                    sb.Append(Txt.Get("ui_combat", "scenario_incoming_units"));
                    sb.Append(": [ff]");
                    sb.Append(arrivingUnitCount);
                    sb.Append("[aa] ");
                    for (int i = 0; i < arrivingUnitCount; i++)
                    { 
                        sb.Append("■");
                    }
                    sb.Append("[ff]");
                }

                // Only the first indirect participant linked to this state key adds its overworld
                // name as a source line.
                if (indirectParticipantsPresent)
                {
                    foreach (var entity in indirectParticipants)
                    {
                        string locationKey = entity.combatParticipantIndirect.scenarioStateKey;
                        if (string.IsNullOrEmpty(locationKey) || locationKey != displayKey)
                            continue;

                        string overworldEntityName = OverworldUIIntelService.GetEntityName(IDUtility.GetLinkedOverworldEntity(entity), false, true);
                        sb.Append("\n[aa]");
                        sb.Append(Txt.Get("ui_combat", "scenario_from"));
                        sb.Append(": [ff]");
                        sb.Append(overworldEntityName);
                        break;
                    }
                }

                instance.labelDesc.text = sb.ToString();

                // The full row height is the top area plus the description height plus 12 px of
                // padding, such as 40 + 30 + 12 = 82. It sizes all three background sprites and
                // advances the offset for the next row.
                int groupHeightFull = groupHeight + instance.labelDesc.height + 12;
                instance.spriteBackgroundMain.height = groupHeightFull;
                instance.spriteBackgroundGradient.height = groupHeightFull;
                instance.spriteBackgroundFrame.height = groupHeightFull;
                bgOffset += groupHeightFull;

                // The sidebar is centered vertically, at 41 px down for an 82 px row.
                int groupHeightHalved = Mathf.RoundToInt(groupHeightFull / 2f);
                instance.widgetSidebar.transform.localPosition = new Vector3(-408f, -groupHeightHalved, 0f);
                instance.widgetSidebar.gameObject.SetActive(true);
                // Checkboxes follow UI data when present, are hidden for retreat rows without UI
                // data, and are shown otherwise. A completed state is fully opaque and an open one
                // half transparent.
                bool showCheckboxes = true;
                if (stateData.ui != null)
                    showCheckboxes = stateData.ui.checkboxUsed;
                else if (stateData.locationRetreat != null)
                    showCheckboxes = false;
                instance.spriteCheckbox.spriteName = stageChange ? "s_toggle_on_alt" : "s_toggle_off";
                instance.spriteCheckbox.alpha = showCheckboxes ? (stageChange ? 1f : 0.5f) : 0f;

                // The location icon marks rows whose volume or location data OnStateClick can move
                // the camera to.
                bool showLocation = stateData.volume != null || stateData.location != null;
                instance.spriteLocation.gameObject.SetActive(showLocation);

                // Foreground widgets keep their own alpha, while background widgets take the full
                // color including alpha.
                foreach (var uiElement in instance.widgetsColoredForeground)
                {
                    uiElement.SetColorNoAlpha(colorForeground);
                }
                foreach (var uiElement in instance.widgetsColoredBackground)
                {
                    uiElement.color = colorBackground;
                }

                // Row tooltips exist only in developer mode and are anchored by their top-right
                // corner at the sidebar's x and the row's full height.
                instance.button.tooltipUsed = developerMode;
                if (developerMode)
                {
                    instance.button.tooltipHeader = string.Empty;
                    instance.button.tooltipContent = sbDevBlock.ToString();
                    instance.button.tooltipColor = colorBackground.WithAlpha(0.5f);
                    instance.button.tooltipOffset = new Vector3(-408f, -groupHeightFull);
                    instance.button.tooltipPivot = UIWidget.Pivot.TopRight;
                }
            }

            // Show Overworld memory sources in combat
            var hasDisplayedMemories = combat.hasScenarioMemoryDisplayed;
            // Memory rows follow the state rows, one per displayed memory key, using the same
            // pool, counter and offset.
            if (hasDisplayedMemories)
            {
                var playerBase = IDUtility.playerBasePersistent;
                var memoriesDisplayed = combat.scenarioMemoryDisplayed.s;
                foreach (string memoryKey in memoriesDisplayed)
                {
                    var memoryData = DataMultiLinker<DataContainerOverworldMemory>.GetEntry(memoryKey, true);
                    // Memories without a definition, a UI block or a name are skipped.
                    if (memoryData == null || memoryData.ui == null || string.IsNullOrEmpty(memoryData.ui.textName))
                        continue;

                    string memoryDisplayedValue = OverworldUtility.TryGetMemoryTextValue(playerBase, memoryKey);
                    string memoryDesc = memoryData.ui.textName;

                    OverworldUtility.TryGetMemoryFloat(playerBase, memoryKey, out float rawValue);

                    // A display range hides the row when the raw value falls outside it, bounds
                    // included: a range of 0..5 shows 5 but not 6.
                    if (memoryData.ui.combatDisplayRange != null)
                    {
                        var combatDisplayRange = memoryData.ui.combatDisplayRange.v;
                        if (rawValue < combatDisplayRange.x || rawValue > combatDisplayRange.y)
                            continue;
                    }

                    // Memory rows show the memory's text value in the large header, with no
                    // progress bar or sidebar and a fixed 40 px top area.
                    var instance = ActivateGroup(groupHolder, poolSizeLast, bgOffset, ref poolInstanceIndex, ref poolInstancesUsed, ref groupCount);
                    instance.labelHeaderLarge.gameObject.SetActive(true);
                    instance.labelHeaderSmall.gameObject.SetActive(false);
                    instance.spriteFillBackground.gameObject.SetActive(false);
                    instance.spriteFillForeground.gameObject.SetActive(false);
                    instance.spriteCollectionFillForeground.gameObject.SetActive(false);

                    int groupHeight = 40;
                    instance.labelDesc.transform.localPosition = new Vector3(-24f, -groupHeight, 0f);

                    var verticalAccentColor = colorMemoryHeaderNeutral;
                    if (!string.IsNullOrEmpty(memoryData.ui.combatColorOverride))
                    {
                        verticalAccentColor = DataHelperUI.GetColor(memoryData.ui.combatColorOverride);
                    }

                    instance.labelHeaderLarge.text = memoryDisplayedValue;
                    instance.labelHeaderLarge.color = verticalAccentColor;
                    instance.labelDesc.text = memoryDesc;

                    int groupHeightFull = groupHeight + instance.labelDesc.height + 12;
                    instance.spriteBackgroundMain.height = groupHeightFull;
                    instance.spriteBackgroundGradient.height = groupHeightFull;
                    instance.spriteBackgroundFrame.height = groupHeightFull;
                    bgOffset += groupHeightFull;

                    instance.widgetSidebar.gameObject.SetActive(false);

                    foreach (var uiElement in instance.widgetsColoredForeground)
                    {
                        uiElement.SetColorNoAlpha(colorStateIdleForeground);
                    }
                    foreach (var uiElement in instance.widgetsColoredBackground)
                    {
                        uiElement.color = colorStateIdleBackground;
                    }

                    instance.button.tooltipUsed = developerMode;
                    if (developerMode)
                    {
                        sbDevBlock.Clear();
                        sbDevBlock.Append("[aa]Overworld memory key:\n[ff]");
                        sbDevBlock.Append(memoryKey);
                        sbDevBlock.Append("\n\n[aa]Raw value:\n[ff]");
                        sbDevBlock.Append(rawValue);
                        instance.button.tooltipHeader = string.Empty;
                        instance.button.tooltipContent = sbDevBlock.ToString();
                        instance.button.tooltipColor = colorStateIdleBackground.WithAlpha(0.5f);
                        instance.button.tooltipOffset = new Vector3(-408f, -groupHeightFull);
                        instance.button.tooltipPivot = UIWidget.Pivot.TopRight;
                    }
                }
            }

            // The target background height spans the rows plus the space above the holder: a
            // holder at -120 with 200 px of rows gives 320.
            backgroundHeightTarget = bgOffset - Mathf.RoundToInt(groupHolder.transform.localPosition.y);

            // Root totals are appended last, after every row has been counted.
            if (developerMode)
            {
                sbDevRoot.Append("\n\n[aa]Background height target: [ff]");
                sbDevRoot.Append(backgroundHeightTarget);
                sbDevRoot.Append("\n[aa]Group count: [ff]");
                sbDevRoot.Append(groupCount);
                sbDevRoot.Append("\n[aa]Group offset: [ff]");
                sbDevRoot.Append(bgOffset);
                buttonDevInfo.tooltipContent = sbDevRoot.ToString();
            }

            // Rows beyond the used count go back to the pool helper, and the collider list is then
            // refreshed for the new layout.
            UIHelper.HideUnusedPoolInstances(groupPool, poolInstancesUsed);
            RefreshColliderList();
        }

        private void ConfigureGroup(CIHelperScenarioState instance)
        {

        }

        /// <summary>
        /// Moves the camera to what a clicked state refers to: its volume, else its location, else
        /// a unit from its linked or first unit check. Each branch returns once it acts, and a
        /// missing target leaves the camera unchanged.
        /// </summary>
        private void OnStateClick(object arg)
        {
            string stateKey = arg as string;
            if (string.IsNullOrEmpty(stateKey))
                return;
            var stateData = ScenarioUtility.GetStateDefinition(stateKey);
            if (stateData == null)
                return;

            var combat = Contexts.sharedInstance.combat;
            if (stateData.volume != null)
            {
                var stateVolumeData = combat.hasScenarioStateVolume ? combat.scenarioStateVolume.s : null;
                string locationKey = stateVolumeData != null && stateVolumeData.ContainsKey(stateKey) ? stateVolumeData[stateKey] : null;
                var targetData = ScenarioUtility.GetVolumeFromCurrentArea(locationKey);
                if (targetData != null)
                {
                    Vector3 point = targetData.origin.ToVector3();
                    // The focus is the volume's center: origin (2,1,4) with size (3,3,3) gives
                    // (3,2,5), and negating y and scaling by 3 gives (9,-6,15).
                    Vector3 size = targetData.size.ToVector3() - Vector3.one;
                    Vector3 focusPoint = point + size * 0.5f;
                    GameCameraSystem.MoveToLocation(new Vector3(focusPoint.x, -focusPoint.y, focusPoint.z) * 3.0f);
                    GameCameraSystem.ClearTarget();
                    return;
                }
            }
            else if (stateData.location != null)
            { 
                var stateLocationData = combat.hasScenarioStateLocations ? combat.scenarioStateLocations.s : null;
                string locationKey = stateLocationData != null && stateLocationData.ContainsKey(stateKey) ? stateLocationData[stateKey] : null;
                var targetData = ScenarioUtility.GetLocationFromCurrentArea(locationKey);
                if (targetData != null)
                {
                    var point = targetData.point;
                    GameCameraSystem.MoveToLocation(point);
                    GameCameraSystem.ClearTarget();
                    return;
                }
            }
            else if (stateData.unitCheckLinked != null || (stateData.unitChecks != null && stateData.unitChecks.Count > 0))
            {
                // The linked check takes priority over the check list.
                var unitCheck = stateData.unitCheckLinked != null 
                    ? stateData.unitCheckLinked 
                    : stateData.unitChecks[0];
                if (unitCheck != null)
                {
                    // A random unit passing the check's filter is chosen; destroyed units and
                    // units without an ID are ignored.
                    var target = unitCheck.GetFilteredUnitRandom();
                    if (target != null && !target.isDestroyed && target.hasId)
                    {
                        CombatUIUtility.MoveCameraToUnit(target.id.id);
                        CIViewCombatPopups.AddPopup("vision_entry", true, target);
                        AudioUtility.CreateAudioEvent("ui_boss_target_unit_hover");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the next pooled row, records it for this pass, names it by the running count and
        /// places it at the given downward offset. The pool indices and counter are carried through
        /// refs so that both row loops share one iteration.
        /// </summary>
        private CIHelperScenarioState ActivateGroup(Transform holder, int poolSizeLast, int groupOffset, ref int poolInstanceIndex, ref int poolInstancesUsed, ref int groupCount)
        {
            var helper = UIHelper.GetInstanceFromPool(groupPool, groupPrefab, holder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
            groupInstances.Add(helper);

            helper.name = groupCount.ToString();
            var transform = helper.transform;
            transform.parent = holder;
            transform.localPosition = new Vector3(0f, -groupOffset, 0f);
            groupCount += 1;

            return helper;
        }

        /// <summary>
        /// Clears the remembered retreat flags for a new scenario.
        /// </summary>
        public void OnScenarioSetup()
        {
            retreatPossibleLast = false;
            retreatPositiveLast = false;
        }

        /// <summary>
        /// Debug button: replaces the combat state-refresh component with 0.
        /// </summary>
        private void OnStateRefresh()
        {
            Contexts.sharedInstance.combat.ReplaceScenarioStateRefresh(0);
        }

        /// <summary>
        /// Debug button: sets the combat transition-refresh flag.
        /// </summary>
        private void OnTransitionRefresh()
        {
            Contexts.sharedInstance.combat.isScenarioTransitionRefresh = true;
        }

        /// <summary>
        /// Toggles the details section between visible and hidden.
        /// </summary>
        private void OnVisibilityToggle()
        {
            hideableDetails.SetVisible(!hideableDetails.IsVisible());
        }

        /// <summary>
        /// Sets the time label, which ApplyDeveloperMode shows only in debug mode.
        /// </summary>
        public void OnTime(string time)
        {
            labelTime.text = time;
        }

        /// <summary>
        /// The panel root is active only when both the combat UI feature and the scenario status
        /// feature are unlocked; the second is checked only if the first is.
        /// </summary>
        public void RefreshFeatureDependentUI()
        {
            bool gameUIEnabled = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
            if (gameUIEnabled)
            {
                bool infoAndVidiotsEnabled = OverworldUtility.IsFeatureUnlocked("feature_combat_scenario_status");
                gameUIEnabled = infoAndVidiotsEnabled;
            }
            holderRoot.SetActive(gameUIEnabled);
        }
    }
}
