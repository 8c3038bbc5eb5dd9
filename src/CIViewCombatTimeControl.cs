/*
 * Drives the combat time-control panel, turning buttons, input actions and debug keys into
 * time-scale requests for two targets. During live simulation, it writes the combat context's time
 * scale components. During replay, it writes playback state on CombatReplayHelper.
 * SetTimeScaleTarget and OnPauseToggle both record which speed option is current in
 * timeScaleIndexLast and then call RefreshSpeedAvailability, which disables that option's button
 * in buttonsSpeed. RedrawStatus and RedrawStatusForReplay then rewrite the speed and status
 * labels. OnReplayActive switches the panel's size, label position and redraw path between the two
 * modes.
 */
using System.Collections.Generic;

using UnityEngine;

using PhantomBrigade.Input.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;

public class CIViewCombatTimeControl : CIView
{
    /// <summary>
    /// Set in Awake, so OnSpeedSlowExternal and the static IsSafe check depend on this view having
    /// awoken first.
    /// </summary>
    public static CIViewCombatTimeControl ins;

    public UIWidget holder;

    public CIButton buttonPause;
    public CIButton buttonSpeedSlow;
    public CIButton buttonSpeedHalf;
    public CIButton buttonSpeedFull;
    public CIButton buttonSpeedFast1;
    public CIButton buttonSpeedFast2;
    public CIButton buttonReplayMode;
    public List<CIButton> buttonsSpeed;

    public UILabel labelStatus;
    public UILabel labelSpeed;
    public UILabel labelReplayMode;
    public UISprite spriteReplayMode;

    /// <summary>
    /// Panel width and height used by OnReplayActive, the wider one leaving room for the replay
    /// mode button.
    /// </summary>
    public Vector2Int holderSizeExecution = new Vector2Int(192, 92);
    public Vector2Int holderSizeReplayMode = new Vector2Int(240, 92);
    public int labelSpeedOffsetReplay = 228;
    public int labelSpeedOffsetNormal = 180;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
        buttonPause.callbackOnClick = new UICallback(OnPause);
        buttonSpeedSlow.callbackOnClick = new UICallback(OnSpeedSlow);
        buttonSpeedHalf.callbackOnClick = new UICallback(OnSpeedHalf);
        buttonSpeedFull.callbackOnClick = new UICallback(OnSpeedFull);
        buttonReplayMode.callbackOnClick = new UICallback(OnReplayMode);
    }

    public override void TryEntry()
    {
        base.TryEntry();
        bool replayActive = CombatReplayHelper.activeLast;
        OnReplayActive(replayActive);
    }

    /// <summary>
    /// True only once simulation time is above zero and the turn counter is non-zero, the same
    /// guard SetTimeScaleTarget and OnPauseToggle apply inline.
    /// </summary>
    private bool IsTimeAdjustable()
    {
        CombatContext combat = Contexts.sharedInstance.combat;
        float simulationTime = combat.simulationTime.f;
        int currentTurn = combat.currentTurn.i;
        if (simulationTime <= 0f || currentTurn == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Index into buttonsSpeed of the option last chosen: 0 pause, 1 slow, 2 half, 3 full, and -1
    /// before any choice.
    /// </summary>
    private int timeScaleIndexLast = -1;

    /// <summary>
    /// Per-frame input polling, skipped unless the CombatMain input context is available and time
    /// control is currently allowed.
    /// </summary>
    protected override void UpdateActive()
    {
        if (!InputHelper.IsInputAvailableInContext("CombatMain"))
            return;

        if (!IsTimeControlAllowed())
            return;

        // The else-if chain means at most one time action is consumed and applied per frame,
        // checked in this order.
        if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimePause))
        {
            OnPause();
        }
        else if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimeSlow))
        {
            OnSpeedSlow();
        }
        else if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimeHalf))
        {
            OnSpeedHalf();
        }
        else if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimeFull))
        {
            OnSpeedFull();
        }
        else if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimeToggle))
        {
            OnPauseToggle();
        }

        // Cancel leaves replay when one is running; the developer-only number keys for fast speeds
        // are checked only outside replay.
        if (CombatReplayHelper.IsReplayActive())
        {
            if (InputHelper.CheckAndConsumeAction(InputAction.Cancel))
            {
                CombatReplayHelper.SetReplayActive(false);
            }
        }
        else if (DataShortcuts.debug.developerMode)
        {
            if (Input.GetKeyDown(KeyCode.Alpha5))
                OnSpeedFast1();
            else if (Input.GetKeyDown(KeyCode.Alpha6))
                OnSpeedFast2();
        }
    }

    public static void OnSpeedSlowExternal()
    {
        ins.OnSpeedSlow();
    }

    /// <summary>
    /// Adjust simulation time scale manually using buttons; time between turns depends on this playback speed
    /// </summary>
    private void OnPause()
    {
        // Non-normalized zero maps to index 0 and a clamped scale of 0, which acts as pause in
        // both modes.
        SetTimeScaleTarget(0f, false);
    }

    private void OnSpeedSlow()
    {
        // Normalized zero is not a pause: it lerps to the slowest configured scale and selects
        // index 1.
        SetTimeScaleTarget(0f, true);
    }

    private void OnSpeedHalf()
    {
        SetTimeScaleTarget(0.5f, true);
    }

    private void OnSpeedFull()
    {
        SetTimeScaleTarget(1f, true);
    }

    private void OnSpeedFast1()
    {
        // Values above 1 only exceed normal speed in developer mode, where SetTimeScaleTarget
        // extrapolates past the main scale; otherwise they are clamped like full speed.
        SetTimeScaleTarget(3f, true);
    }

    private void OnSpeedFast2()
    {
        SetTimeScaleTarget(6f, true);
    }

    /// <summary>
    /// Blocks time control during cutscenes and scenario intros, and in any UI mode other than
    /// Replay or Simulating.
    /// </summary>
    private bool IsTimeControlAllowed()
    {
        GameContext game = Contexts.sharedInstance.game;
        CombatContext combat = Contexts.sharedInstance.combat;
        if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
            return false;

        CombatUIModes uiMode = Contexts.sharedInstance.input.combatUIMode.e;
        if (!(uiMode == CombatUIModes.Replay || uiMode == CombatUIModes.Simulating))
            return false;

        return true;
    }

    /// <summary>
    /// Request a specific time multiplier with or without normalized scale
    /// </summary>
    public void SetTimeScaleTarget(float timeScale, bool normalized = false)
    {
        CombatUIModes uiMode = Contexts.sharedInstance.input.combatUIMode.e;
        if (!IsTimeControlAllowed())
            return;

        // Index selection: non-normalized is pause (0), at least 0.9 is full (3), at most 0.1 is
        // slow (1), anything between is half (2). For example, 0.5 normalized gives 2.
        timeScaleIndexLast = -1;
        if (!normalized)
        {
            timeScaleIndexLast = 0;
        }
        else if (timeScale >= 0.9f)
        {
            timeScaleIndexLast = 3;
        }
        else if (timeScale <= 0.1f)
        {
            timeScaleIndexLast = 1;
        }
        else
        {
            timeScaleIndexLast = 2;
        }

        RefreshSpeedAvailability();

        // The button highlight is updated before this branch, so it changes even when the
        // simulation guard below returns early.
        if (uiMode == CombatUIModes.Simulating)
        {
            CombatContext combat = Contexts.sharedInstance.combat;
            DataContainerSettingsSimulation sim = DataShortcuts.sim;

            float simulationTime = combat.simulationTime.f;
            int currentTurn = combat.currentTurn.i;
            // Turns are treated as 5 seconds long here. For example, turn 2 at simulation time
            // 10.1 gives a distance of 0.1, which is within 0.25 of the boundary, so the request
            // is ignored.
            float distance = Mathf.Abs(simulationTime - currentTurn * 5);
            if (simulationTime <= 0f || currentTurn == 0 || distance <= 0.25f)
                return;

            float timeScaleMainInverse = sim.timeScaleMain;
            float timeScaleMainSlowest = sim.timeScaleSlow;
            // Normalized input maps 0..1 onto the slow..main range. For example, if slow were 0.2
            // and main 1, then 0.5 gives 0.6. Non-normalized input is used directly, clamped to
            // 0..1.
            float targetTimeScale = normalized ? Mathf.Lerp(timeScaleMainSlowest, timeScaleMainInverse, Mathf.Clamp01(timeScale)) : Mathf.Clamp01(timeScale);
            if (DataShortcuts.debug.developerMode && timeScale > 1f)
            {
                // LerpUnclamped extrapolates beyond the main scale. With the same example values,
                // 3 gives 0.2 + 0.8 × 3 = 2.6.
                targetTimeScale = normalized ? Mathf.LerpUnclamped(timeScaleMainSlowest, timeScaleMainInverse, timeScale) : timeScale;
            }
            // The standard, target and current scales are all set together so the change applies
            // immediately instead of being eased toward.
            combat.ReplaceSimulationStandardTimeScale(targetTimeScale);
            combat.ReplaceSimulationTargetTimeScale(targetTimeScale);
            combat.ReplaceSimulationTimeScale(targetTimeScale);
            RedrawStatus();
        }
        else if (uiMode == CombatUIModes.Replay)
        {
            if (!normalized)
            {
                CombatReplayHelper.playbackActive = false;
            }
            else
            {
                CombatReplayHelper.playbackActive = true;
                // Replay only has three playback speeds. Under 0.33 gives 0.12, over 0.66 gives
                // 1.2, otherwise 0.6, so 0.5 lands on 0.6.
                if (timeScale < 0.330f)
                {
                    CombatReplayHelper.playbackSpeedTarget = 0.12f;
                }
                else if (timeScale > 0.660f)
                {
                    CombatReplayHelper.playbackSpeedTarget = 1.2f;
                }
                else
                {
                    CombatReplayHelper.playbackSpeedTarget = 0.6f;
                }
                // If time has passed the total replay time, go back to start
                if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.Once && CombatReplayHelper.previewTime >= 5f)
                {
                    CombatReplayHelper.previewTime = 0f;
                }
            }
            RedrawStatusForReplay();
        }
    }

    /// <summary>
    /// Marks the currently selected speed button unavailable and every other one available, keyed
    /// by list position.
    /// </summary>
    private void RefreshSpeedAvailability()
    {
        for (int i = 0; i < buttonsSpeed.Count; i++)
        {
            bool notCurrentScaleOption = timeScaleIndexLast == i;
            buttonsSpeed[i].available = !notCurrentScaleOption;
        }
    }

    /// <summary>
    /// Slow down or speed up time to the opposite of current setting
    /// </summary>
    public void OnPauseToggle()
    {
        // Simulation and replay toggle differently: simulation flips between the main and slowest
        // scales, while replay flips playback on and off.
        CombatUIModes uiMode = Contexts.sharedInstance.input.combatUIMode.e;
        if (!IsTimeControlAllowed())
            return;

        if (uiMode == CombatUIModes.Simulating)
        {
            DataContainerSettingsSimulation sim = DataShortcuts.sim;
            CombatContext combat = Contexts.sharedInstance.combat;
            float simulationTime = combat.simulationTime.f;
            int currentTurn = combat.currentTurn.i;
            if (simulationTime <= 0f || currentTurn == 0)
                return;

            float timeScaleMainInverse = sim.timeScaleMain;
            float timeScaleMainSlowest = sim.timeScaleSlow;
            // Speed counts as fast only when the standard scale roughly equals the main scale. Any
            // other value, including a half setting, toggles to main.
            bool wasTimeFast = UtilityMath.RoughlyEqual(combat.simulationStandardTimeScale.f, timeScaleMainInverse);
            float targetTimeScale = wasTimeFast ? timeScaleMainSlowest : timeScaleMainInverse;
            // Only standard and target are replaced, not the current scale, so the change is not
            // applied instantly the way SetTimeScaleTarget applies it.
            combat.ReplaceSimulationStandardTimeScale(targetTimeScale);
            combat.ReplaceSimulationTargetTimeScale(targetTimeScale);

            timeScaleIndexLast = -1;
            if (wasTimeFast)
            {
                timeScaleIndexLast = 1;
            }
            else
            {
                timeScaleIndexLast = 3;
            }
            RefreshSpeedAvailability();
        }
        else if (uiMode == CombatUIModes.Replay)
        {
            CombatReplayHelper.playbackActive = !CombatReplayHelper.playbackActive;
            if (CombatReplayHelper.playbackActive)
            {
                // Resuming with a zero target would leave playback frozen, so a small 0.10 target
                // is substituted. Current speed is then snapped to the target.
                if (UtilityMath.RoughlyEqual(CombatReplayHelper.playbackSpeedTarget, 0f))
                {
                    CombatReplayHelper.playbackSpeedTarget = 0.10f;
                }
                CombatReplayHelper.playbackSpeedCurrent = CombatReplayHelper.playbackSpeedTarget;
                Debug.Log($"Replay playing (from toggle) | Target time scale last set to: {CombatReplayHelper.playbackSpeedTarget:F2}");
                if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.Once && CombatReplayHelper.previewTime >= 5f)
                {
                    CombatReplayHelper.previewTime = 0f;
                }
            }
            else
            {
                Debug.Log("Replay paused (from toggle)");
            }

            timeScaleIndexLast = -1;
            // Uses the same index thresholds as SetTimeScaleTarget, applied to the replay target.
            // A substituted 0.10 therefore selects the slow button (1).
            if (!CombatReplayHelper.playbackActive)
            {
                timeScaleIndexLast = 0;
            }
            else if (CombatReplayHelper.playbackSpeedTarget >= 0.9f)
            {
                timeScaleIndexLast = 3;
            }
            else if (CombatReplayHelper.playbackSpeedTarget <= 0.1f)
            {
                timeScaleIndexLast = 1;
            }
            else
            {
                timeScaleIndexLast = 2;
            }
            RefreshSpeedAvailability();
            RedrawStatusForReplay();
        }
    }

    /// <summary>
    /// Exit combat replay if it is active
    /// </summary>
    private void OnExitAttempt()
    {
        // Turns off replay only when the UI is in Replay mode and a replay is actually active.
        CombatUIModes uiMode = Contexts.sharedInstance.input.combatUIMode.e;
        if (!IsTimeControlAllowed())
            return;

        if (uiMode != CombatUIModes.Replay || !CombatReplayHelper.IsReplayActive())
            return;

        CombatReplayHelper.SetReplayActive(false);
    }

    /// <summary>
    /// Toggle repeat mode within combat replay
    /// </summary>
    private void OnReplayMode()
    {
        // Cycles Once, Repeat, PingPong, then back to Once.
        if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.Once)
        {
            CombatReplayHelper.autoplayMode = ReplayAutoplayMode.Repeat;
            // Switching to Repeat while paused at the 5-second end resumes playback so the loop
            // starts.
            if (!CombatReplayHelper.playbackActive && CombatReplayHelper.previewTime >= 5f)
            {
                CombatReplayHelper.playbackActive = true;
            }
        }
        else if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.Repeat)
        {
            CombatReplayHelper.autoplayMode = ReplayAutoplayMode.PingPong;
        }
        else if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.PingPong)
        {
            CombatReplayHelper.autoplayMode = ReplayAutoplayMode.Once;
        }
        RedrawStatusForReplay();
    }

    // Update labels for combat replay

    public void RedrawStatusForReplay()
    {
        if (CombatReplayHelper.playbackActive)
        {
            // Target speeds are scaled by about 1.667 for display, so 0.6 shows as 1.00x, 1.2 as
            // 2.00x and 0.12 as 0.20x.
            labelSpeed.text = string.Format("{0:F2}x", CombatReplayHelper.playbackSpeedTarget * 1.66666f);
            labelStatus.text = Txt.Get("ui_combat", "time_playing");
        }
        else
        {
            labelSpeed.text = "0.00x";
            labelStatus.text = Txt.Get("ui_combat", "time_paused");
        }

        if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.Once)
        {
            spriteReplayMode.spriteName = "s_icon_sm_play_once";
            labelReplayMode.text = Txt.Get("ui_combat", "time_once");
        }
        else if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.Repeat)
        {
            spriteReplayMode.spriteName = "s_icon_sm_play_repeat";
            labelReplayMode.text = Txt.Get("ui_combat", "time_repeat");
        }
        else if (CombatReplayHelper.autoplayMode == ReplayAutoplayMode.PingPong)
        {
            spriteReplayMode.spriteName = "s_icon_sm_play_bounce";
            labelReplayMode.text = Txt.Get("ui_combat", "time_mirror");
        }

        // Also redraws the timeline view, which must have set its own static instance before this
        // runs.
        CIViewCombatTimeline.ins.RedrawStatusForReplay();
    }

    /// <summary>
    /// Switches layout between replay and live execution and redraws with the matching method. The
    /// replay mode button is shown only during replay.
    /// </summary>
    public void OnReplayActive(bool active)
    {
        buttonReplayMode.gameObject.SetActive(active);
        holder.SetDimensions(active ? holderSizeReplayMode.x : holderSizeExecution.x, active ? holderSizeReplayMode.y : holderSizeExecution.y);
        labelSpeed.transform.SetPositionLocalX(active ? labelSpeedOffsetReplay : labelSpeedOffsetNormal);
        if (active)
        {
            RedrawStatusForReplay();
        }
        else
        {
            RedrawStatus();
        }
    }

    /// <summary>
    /// Redraw labels to display time control status
    /// </summary>
    public void RedrawStatus()
    {
        DataContainerSettingsSimulation sim = DataShortcuts.sim;
        CombatContext combatContext = Contexts.sharedInstance.combat;
        float timeScaleSet = combatContext.simulationTimeScale.f;
        float timeScaleStandard = combatContext.simulationStandardTimeScale.f;
        float timeScaleMainInverse = sim.timeScaleMain;
        float timeScaleMainSlowest = sim.timeScaleSlow;
        // Status thresholds are 66% and 33% of the way from slowest to main. The standard scale
        // above the first reads full, above the second half, above 0.01 slow, and anything else
        // paused.
        float timeScaleThreshold1 = Mathf.Lerp(timeScaleMainSlowest, timeScaleMainInverse, 0.66f);
        float timeScaleThreshold2 = Mathf.Lerp(timeScaleMainSlowest, timeScaleMainInverse, 0.33f);
        // The displayed multiplier is the current scale relative to the main scale, with the
        // divisor floored at 0.1. For example, with main 1 and current 0.5 it shows 0.50x.
        float timeScaleDisplay = timeScaleSet * (1f / Mathf.Max(0.1f, timeScaleMainInverse));
        string description;
        if (timeScaleStandard > timeScaleThreshold1)
        {
            description = Txt.Get("ui_combat", "time_speed_full");
        }
        else if (timeScaleStandard > timeScaleThreshold2)
        {
            description = Txt.Get("ui_combat", "time_speed_half");
        }
        else if (timeScaleStandard > 0.01f)
        {
            description = Txt.Get("ui_combat", "time_speed_slow");
        }
        else
        {
            description = Txt.Get("ui_combat", "time_paused");
        }

        labelSpeed.text = string.Format("{0:F2}x", timeScaleDisplay);
        labelStatus.text = description;
    }

    public void RefreshFeatureDependentUI()
    {
        bool combatUIUnlocked = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
        bool combatReplayUnlocked = OverworldUtility.IsFeatureUnlocked("feature_combat_replay");
        // The panel is shown only when both the combat UI and combat replay features are unlocked.
        holder.gameObject.SetActive(combatUIUnlocked & combatReplayUnlocked);
    }
}
