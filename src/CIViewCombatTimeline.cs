/*
 * Drives the combat timeline panel for the selected unit. It draws planned and painted actions as
 * bars on a primary and a secondary track, predicts heat across the turn, and draws incoming
 * strikes. It also handles scrubbing, replay toggling, action dragging and two-click action
 * removal. Callers push state in through OnSelectedUnitChange, OnTimeChange,
 * OnPlannedActionChange, OnPlannedActionRemoval, OnPaintedActionChange and OnModeChange; these
 * rebuild or edit the helpers in helpersActionsPlanned and then call RedrawHeat and
 * RedrawTimeHorizon. Every horizontal position comes from the same formula: timelineOffsetLeft
 * plus seconds since the current turn start times timelineSecondSize. Dragging works on sorted
 * TimelineRegion copies of the unit's actions, pushes neighbours on shared tracks out of overlaps,
 * then writes the new start times back to the action entities.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;


/// <summary>
/// Implements IViewLocalized so that, after Start registers it with CIViewLoader,
/// RefreshLocalization can re-fetch the replay button text.
/// </summary>
public class CIViewCombatTimeline : CIView, IViewLocalized
{
    /// <summary>
    /// Static handle assigned in Awake. IsSafe and several instance methods (Reset,
    /// OnSelectedUnitChange, RedrawTime's fade) read state through it rather than through this.
    /// </summary>
    public static CIViewCombatTimeline ins;

    public GameObject holderPlanning;
    public GameObject holderExecution;
    public GameObject holderReplay;
    public CIButton replayButton;
    public UILabel replayLabel;
    public UILabel replayLabelStatusHeader;
    public UILabel replayLabelStatusHint;
    public UISprite replayIcon;

    public UnityEngine.Color replayColorForegroundOn;
    public UnityEngine.Color replayColorBackgroundOn;
    public UnityEngine.Color replayColorForegroundOff;
    public UnityEngine.Color replayColorBackgroundOff;

    [Space]
    public Transform holderActions;
    /// <summary>
    /// Prefab instanced once per planned action, plus once for the reusable painted bar.
    /// </summary>
    public CIHelperTimelineAction prefabAction;

    [Space]
    public Transform holderHeat;
    public CIHelperTimelineAction prefabHeat;
    public UIHideable hideableHeatCritical;
    public UIHideable hideableHeatNormal;
    public UISpriteCollection spriteCollectionHeat;
    public UISpriteCollection spriteCollectionStrikes;
    public Gradient gradientHeat;
    /// <summary>
    /// When true, RedrawHeat logs a summary line, and the sub-step loop also logs one line per
    /// drawn step.
    /// </summary>
    public bool heatLog = false;
    /// <summary>
    /// Width in UI units of one heat column. RedrawHeat raises it to at least 4. With timelineSize
    /// 640 and the value 8, one turn is drawn as 80 columns.
    /// </summary>
    public int subStepLength = 8;
    public float heatMaxTestMultiplier = 0.66f;
    /// <summary>
    /// Chooses the fixed-step heat simulation in RedrawHeat and the matching lookup in RedrawTime.
    /// False selects the per-action sub-step loop, which stores start times relative to the turn.
    /// </summary>
    public bool heatPredictionNew = true;
    public float heatAlphaNormal = 0.5f;
    public float heatAlphaDanger = 1f;
    public float heatSamplingInterval = 0.125f;
    public string heatSpriteNameNormal = "heat_step_normal";
    /// <summary>
    /// Indexed by how far predicted heat exceeds the overheat threshold. Any index outside the list
    /// uses the last entry, so the list needs at least one name once an overheat step is drawn.
    /// </summary>
    public List<string> heatSpriteNamesDanger = new List<string>();

    [Space]
    public float actionBackgroundSaturation = 0.5f;
    public float actionBackgroundBrightness = 0.5f;

    /// <summary>
    /// Pixel geometry used by every bar: left and bottom margins, a turn's width in pixels, the
    /// height of one track, and pixels per second.
    /// </summary>
    public int timelineOffsetLeft = 32;
    public int timelineOffsetBottom = 16;
    public int timelineSize = 640;
    public int timelineLineHeight = 32;
    /// <summary>
    /// Recomputed in Start as timelineSize divided by the turn length, so the value set here is
    /// only used before Start runs. RedrawTime and RedrawHeat fall back to 64 if it is not
    /// positive.
    /// </summary>
    public int timelineSecondSize = 128;

    /// <summary>
    /// Converts frame-to-frame change of the scrub target into an audio parameter.
    /// UpdateTimeVelocityForAudio multiplies the time change by unscaled delta time and by this
    /// value.
    /// </summary>
    public float scrubAudioOutputScale = 1000 * 1000 * 1f;
    public float scrubAudioDecaySpeed = 1f;
    public float scrubAudioDampTime = 0.2f;
    public float scrubAudioMaxSpeed = 100000f;

    /// <summary>
    /// Smoothing state for the scrub audio parameter. Last target, current smoothed output, its
    /// target and the SmoothDamp velocity carry over between frames.
    /// </summary>
    private float scrubAudioTargetLast = 0f;
    private float scrubAudioOutput = 0f;
    private float scrubAudioOutputTarget = 0f;
    private float scrubAudioDampVelocity = 0f;
    /// <summary>
    /// Starts at -1 so the first clamped output, normally 0, differs from it and is sent to audio.
    /// </summary>
    private float scrubAudioOutputLast = -1f;
    /// <summary>
    /// The value sent to the time_scrub audio parameter is clamped to this range, -100 to 100.
    /// </summary>
    private Vector2 scrubAudioOutputLimits = new Vector2(-100f, 100f);
    /// <summary>
    /// Running minimum (x) and maximum (y) of the smoothed scrub output.
    /// </summary>
    private Vector2 scrubAudioOutputPeaks = new Vector2(0f, 0f);

    /// <summary>
    /// Last fill value applied by AnimateTimelineFade. New fade tweens start from it, so an
    /// interrupted fade continues without a jump.
    /// </summary>
    private float timelineFadeLast = 0f;

    [Space]
    public CIBar barHeatScrub;
    public UISprite spriteHeatFill;
    public UISprite spriteHeatThreshold;
    public UILabel labelHeatScrubPrimary;
    public UILabel labelHeatScrubSecondary;
    public UILabel labelOverheatDamage;
    public Color colorHeatDeltaUp;
    public Color colorHeatDeltaDown;

    [Space]
    public UIWidget widgetTimelineBlocker;
    public UISprite spriteTimelineBlockerFill;
    public UIWidget widgetPredictionHorizon;

    [Space]
    public CIButton buttonTimeline;
    public CIHoverable hoverableTimeline;
    public UIHideable hideableWarningOverlap;
    public UIHideable hideableWarningLate;
    public UISprite spriteTimelineProgress;
    public UISprite spriteTimelineHead;
    public UISprite spriteTimelineFade;

    [Space]
    public UIHideable hideableWarningProjection;
    public UIHideable hideableWarningOutOfBounds;
    public UISprite spriteProjectionLight;
    public UISprite spriteProjectionFillA;
    public UISprite spriteProjectionFillB;
    public UISprite spriteProjectionIcon;
    public UILabel labelProjectionDeco;
    public UnityEngine.Color colorWarningProjectionNormal;
    public UnityEngine.Color colorWarningProjectionOutOfBounds;

    /// <summary>
    /// A single bar reused for the action being painted. It is created on first use in
    /// OnPaintedActionChange and afterwards only shown or hidden.
    /// </summary>
    private CIHelperTimelineAction helperActionPainted = null;
    /// <summary>
    /// True while the unit-change fade-out runs. RedrawTime skips repositioning action bars then,
    /// because they still belong to the previous unit.
    /// </summary>
    private bool lockActionFilling = false;
    /// <summary>
    /// Seconds left before UpdateWarningTimeouts hides the overlap warning; it counts down only
    /// while warningTimeoutLock is false.
    /// </summary>
    private float warningTimeoutOverlap = 0f;
    private float warningTimeoutLate = 0f;
    /// <summary>
    /// Set while an action is being painted, so the overlap warning follows OnPaintedActionChange
    /// instead of the timeout.
    /// </summary>
    private bool warningTimeoutLock = false;
    /// <summary>
    /// Whether the blocker overlay is shown or animating toward shown. Its last tween value is kept
    /// so a reversed tween resumes from the current point.
    /// </summary>
    private bool timelineBlockerActive = false;
    private float timelineBlockerProgressLast = 0f;
    /// <summary>
    /// Pairs the overheat warning loop events: the start event is sent only while this is false and
    /// the end event only while it is true.
    /// </summary>
    private bool heatWarningAudioStarted = false;
    const float c_heatThresholdWarningBuffer = 5f;
    private bool actionHovered = false;
    /// <summary>
    /// Persistent ID of the unit whose timeline is shown. Most handlers return early when the ID
    /// they are given differs from it.
    /// </summary>
    private int unitPersistentIDSelectedLast = IDUtility.invalidID;
    /// <summary>
    /// Holds the first right-click of a two-click removal. A second right-click on the same ID
    /// disposes the action. Any mode change or unit redraw resets it.
    /// </summary>
    private int idOfActionToRemoveLast = IDUtility.invalidID;
    /// <summary>
    /// timeTarget is the scrub time last pushed into the combat context. timeVelocity is the
    /// smoothed scrub speed that RedrawTime forwards to the execution view.
    /// </summary>
    private float timeTarget = 0f;
    private float timeVelocity = 0f;
    /// <summary>
    /// Bar helpers of the selected unit's planned actions, keyed by action entity ID. Dragging,
    /// removal and heat marking look helpers up here.
    /// </summary>
    private Dictionary<int, CIHelperTimelineAction> helpersActionsPlanned = new Dictionary<int, CIHelperTimelineAction>();
    /// <summary>
    /// Set by OnActionIntersectStart and read by UpdateActionTargeting.
    /// </summary>
    private int actionHoveredID = IDUtility.invalidID;
    /// <summary>
    /// Static so it persists across instances. It is compared against the live overlay button each
    /// frame, and isolines are refreshed only when it changes.
    /// </summary>
    public static bool modifierActiveLast = false;

    /// <summary>
    /// Execution-time heat rate state. The last heat value and its time give a per-second rate, and
    /// the last five rates are averaged through a ring buffer.
    /// </summary>
    private float heatLast = 0f;
    private float heatExecutionLastTime = 0f;
    private float[] heatDeltaHistory = new float[5];
    private int heatDeltaHistoryIndex = 0;
    /// <summary>
    /// Action whose placement update waits two frames. Only the latest queued ID is kept.
    /// </summary>
    private int actionIDQueuedForceUpdate = IDUtility.invalidID;

    /// <summary>
    /// Drag state. Logging toggles debug output, Dragged marks an active drag, and
    /// SecondaryIteration allows corrective recursion in AdjustTimelineRegions. The two lists hold
    /// the snapshot and its modified copy.
    /// </summary>
    private bool timelineRegionLogging = false;
    private bool timelineRegionDragged = false;
    private bool timelineRegionSecondaryIteration = true;
    private TimelineRegion timelineRegionSelected;
    private List<TimelineRegion> timelineRegions = new List<TimelineRegion>();
    private List<TimelineRegion> timelineRegionsModified = new List<TimelineRegion>();
    private StringBuilder sb = new StringBuilder();

    /// <summary>
    /// Value copy of one action's timing used while dragging. Because it is a struct, every edit
    /// has to be written back into its list slot to take effect.
    /// </summary>
    protected struct TimelineRegion
    {
        public float startTime;
        public float offset;
        public float duration;
        /// <summary>
        /// Derived, so changing startTime moves the end with it while the duration stays fixed.
        /// </summary>
        public float endTime => startTime + duration;
        public int actionID;
        public string actionKey;
        public bool wait;
        [HideInInspector]
        public bool changed;
        public bool primary;
        public bool secondary;
        /// <summary>
        /// Set in RefreshTimelineRegions for actions already started before this turn began.
        /// Adjustment skips locked regions or stops at them, and bound checks treat their end as a
        /// floor.
        /// </summary>
        public bool locked;

        /// <summary>
        /// White for unchanged regions and a pale blue tint (hue 0.55, saturation 0.3) for changed
        /// ones.
        /// </summary>
        private Color GetColor
        {
            get
            {
                if (!changed)
                    return new Color(1f, 1f, 1f, 1f);
                else return Color.HSVToRGB(0.55f, 0.3f, 1f);
            }
        }
    }

    /// <summary>
    /// Sprite names for the three parts of each strike marker drawn by RedrawStrikes: fill, glow
    /// and icon.
    /// </summary>
    private string strikeSpriteFill = "rect_gradient2";
    private string strikeSpriteGlow = "s_glow_diamond_m";
    private string strikeSpriteIcon = "s_icon_l16_status_barrier";
    public Color strikeColorFill;
    public Color strikeColorGlow;
    public Color strikeColorIcon;

    /// <summary>
    /// One heat sample per simulated step. RedrawTime looks up the last sample whose startTime is
    /// not after the scrubbed time.
    /// </summary>
    [System.Serializable]
    public struct HeatData
    {
        /// <summary>
        /// Absolute combat time in the fixed-step loop. In the sub-step loop it is seconds from the
        /// turn start, with the initial sample at 0.
        /// </summary>
        public float startTime;
        public float heatAccumulated;
        public float heatAccumulatedNormalized;
        public float heatChange;
        /// <summary>
        /// -1 while not overheated. Otherwise it holds seconds since overheating began: 0 on the
        /// first overheated step, then growing by one step length per step.
        /// </summary>
        public float overheatTimeAccumulated;
    }

    private List<HeatData> heatData = new List<HeatData>();

    /// <summary>
    /// One action's heat contribution prepared by RedrawHeat. It holds its time span, its per-step
    /// heat change and the vent flags.
    /// </summary>
    public struct HeatGeneratingAction
    {
        public DataContainerAction blueprint;
        public float startTime;
        public float endTime;
        public float duration;
        public float heatChangeEquipmentTotal;
        /// <summary>
        /// Heat added in each simulated step while the action is active. It already includes the
        /// duration split and the difficulty multiplier.
        /// </summary>
        public float heatChangePerStep;
        /// <summary>
        /// True only for the action keyed ability_core_vent. During the action, overheat is not
        /// flagged for a step unless the unit was already overheated.
        /// </summary>
        public bool overheatBlock;
        /// <summary>
        /// Set by RedrawHeat when a venting action runs while overheat is already active. The
        /// action's bar then shows its invalid overlay.
        /// </summary>
        public bool overheatInvalidation;
        public CIHelperTimelineAction helper;
    }

    private List<HeatGeneratingAction> heatGeneratingActions = new List<HeatGeneratingAction>();

    private StringBuilder sbTimeline = new StringBuilder();

    /// <summary>
    /// Next free ID in the heat sprite collection. Every column and every warning icon takes one.
    /// </summary>
    private int heatSpriteID = 0;

    /// <summary>
    /// Requires both the static instance and play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// Assigns the static instance and clears any children left under holderActions, so only
    /// helpers created at runtime exist. It also subscribes to replay activation so OnReplayActive
    /// runs when replay turns on or off.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        ins = this;

        UtilityGameObjects.ClearChildren(holderActions);
        CombatReplayHelper.SubscribeToActivation(OnReplayActive);
    }

    protected override void Start()
    {
        base.Start();

        // Fits one turn exactly into timelineSize. For example, 640 pixels over a 5-second turn
        // gives 128 pixels per second.
        timelineSecondSize = Mathf.RoundToInt((float)timelineSize / (float)DataLinker<DataContainerSettingsSimulation>.data.turnLength);

        buttonTimeline.callbackOnClick = new UICallback(OnTimelineClick);
        replayButton.callbackOnClick = new UICallback(OnReplayToggle);
        // Applies the planning (non-replay) layout once before any replay change arrives.
        OnReplayActive(false);

        CIViewLoader.RegisterLocalizedView(this);
    }

    /// <summary>
    /// Scrubbing runs first so the scrub-audio velocity sees this frame's timeTarget. The replay
    /// toggle is checked before the input guard below, so it works even when the rest of input
    /// handling returns early.
    /// </summary>
    protected override void UpdateActive()
    {
        UpdateScrubbing();
        UpdateTimeVelocityForAudio();
        UpdateWarningTimeouts();

        if (InputHelper.CheckAndConsumeAction(InputAction.CombatToggleReplay))
        {
            OnReplayToggle();
        }

        // Resets the stored modifier state when input is unavailable. If the button is still held
        // when input returns, the change is detected and isolines refresh.
        if (!InputHelper.inputActive || InputHelper.player == null || Contexts.sharedInstance.game.isInputBlocked)
        {
            modifierActiveLast = false;
            return;
        }

        bool modifierActive = InputHelper.player.GetButton(InputAction.CombatToggleOverlay);

        CIHelperOverlays.OnModifierUpdate(modifierActive);

        // Isolines are rebuilt only on a change of the modifier state, not every frame it is held.
        if (modifierActiveLast != modifierActive)
        {
            modifierActiveLast = modifierActive;
            ScenarioUtility.UpdateIsolines();
        }
    }

    /// <summary>
    /// Shows the main panel only when combat UI is unlocked. The prediction view is entered or
    /// exited to match four conditions: prediction unlocked, difficulty of at least 1, combat
    /// state, and an existing selected unit. The replay button shows while replay is allowed or
    /// already active.
    /// </summary>
    public void RefreshFeatureDependentUI()
    {
        bool combatOngoing = IDUtility.IsGameState("combat");
        bool combatUnlocked = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
        hideableMainHolder.elements[0].panel.enabled = combatUnlocked;

        bool predictionEnabled =
            OverworldUtility.IsFeatureUnlocked("feature_combat_prediction", out int predictionDifficulty) &&
            predictionDifficulty >= 1 &&
            combatOngoing &&
            IDUtility.GetPersistentEntity(unitPersistentIDSelectedLast) != null;
        bool entered = IsEntered();
        if (predictionEnabled != entered)
        {
            if (predictionEnabled)
                TryEntry();
            else TryExit(null);
        }

        InputContext inputContext = Contexts.sharedInstance.input;
        CombatUIModes mode = (inputContext.hasCombatUIMode ? inputContext.combatUIMode.e : CombatUIModes.None);

        replayButton.gameObject.SetActive(CombatReplayHelper.IsReplayAllowed() || mode == CombatUIModes.Replay);
    }

    /// <summary>
    /// Destroys all planned-action helpers and empties the map, but only hides the painted helper
    /// so it can be reused.
    /// </summary>
    public void Reset()
    {
        unitPersistentIDSelectedLast = IDUtility.invalidID;
        idOfActionToRemoveLast = IDUtility.invalidID;

        if (ins.helpersActionsPlanned != null)
        {
            foreach(var helper in ins.helpersActionsPlanned)
            {
                GameObject.Destroy(helper.Value.gameObject);
            }

            ins.helpersActionsPlanned.Clear();
        }

        if (ins.helperActionPainted != null)
        {
            ins.helperActionPainted.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A click on the empty timeline finishes time placement while placing. In unit selection it
    /// closes the action context and rechecks hints.
    /// </summary>
    private void OnTimelineClick()
    {
        if (!CombatUIUtility.IsCombatUISafe())
            return;

        if (Contexts.sharedInstance.input.combatUIMode.e == CombatUIModes.Time_Placement)
        {
            CombatUIUtility.AttemptToFinishTimePlacement();
        }
        else if (Contexts.sharedInstance.input.combatUIMode.e == CombatUIModes.Unit_Selection)
        {
            CIViewCombatAction.ins.CloseContext();
            ScenarioUtility.RecheckConditionalHints(false);
        }
    }

    /// <summary>
    /// Forces the hover to read as hovered while scrubbing in the world. Because statusOverride is
    /// set, UpdateScrubbing stops reading the mouse over the timeline until OnInWorldScrubbingEnd.
    /// </summary>
    public void OnInWorldScrubbingStart()
    {
        if (hoverableTimeline.statusOverride) return;
        hoverableTimeline.statusOverride = true;
        hoverableTimeline.statusOverrideValue = true;
    }

    /// <summary>
    /// Clears the override and the hovered flag, so timeline scrubbing resumes only after the
    /// pointer hovers again.
    /// </summary>
    public void OnInWorldScrubbingEnd()
    {
        if (!hoverableTimeline.statusOverride) return;
        hoverableTimeline.statusOverride = false;
        hoverableTimeline.isHoveredOver = false;
    }

    /// <summary>
    /// Marks the timeline hovered and not updated, which makes UpdateScrubbing return for the whole
    /// execution. It resets the target time and swaps the planning widgets for the execution
    /// widgets.
    /// </summary>
    public void OnExecutionStart()
    {
        hoverableTimeline.statusUpdated = false;
        hoverableTimeline.statusOverride = true;
        hoverableTimeline.statusOverrideValue = true;

        timeTarget = 0f;

        holderPlanning.SetActive(false);
        holderExecution.SetActive(true);
        CIViewCombatExecution.ins.OnExecutionStart();
    }
    
    /// <summary>
    /// Re-enables hover tracking and immediately redraws at the current simulation time, so the
    /// head and heat show the new turn before any scrub.
    /// </summary>
    public void OnExecutionEnd()
    {
        hoverableTimeline.statusUpdated = true;
        hoverableTimeline.statusOverride = false;

        timeTarget = 0f;

        OnTimeChange(Contexts.sharedInstance.combat.simulationTime.f);

        holderPlanning.SetActive(true);
        holderExecution.SetActive(false);
        CIViewCombatExecution.ins.OnExecutionEnd();
    }

    /// <summary>
    /// Switches the timeline to another unit in three steps: fade the icons out over 0.25 s,
    /// rebuild the bars at the end of the fade, then fade back in. It returns on a repeated ID or
    /// outside combat with simulation time.
    /// </summary>
    public void OnSelectedUnitChange(int unitPersistentID)
    {
        if (ins.unitPersistentIDSelectedLast == unitPersistentID || !IDUtility.IsGameState("combat") || !Contexts.sharedInstance.combat.hasSimulationTime)
            return;

        ins.unitPersistentIDSelectedLast = unitPersistentID;
        RefreshFeatureDependentUI();
        RedrawStrikes();
        // Stops RedrawTime from moving the old unit's bars while the fade-out runs. OnComplete
        // clears it before the rebuild.
        lockActionFilling = true;

        // Fade all icons out before starting
        spriteTimelineFade.invert = false;
        // Cancels any fade still running on the same object, so the new fade-out starts from
        // timelineFadeLast rather than competing with it.
        LeanTween.cancelIfTweening(ins.spriteTimelineFade.gameObject);
        LTDescr fadeTween = LeanTween.value(ins.spriteTimelineFade.gameObject, ins.timelineFadeLast, 1f, 0.25f);
        fadeTween.setEase(LeanTweenType.easeInSine);
        fadeTween.setIgnoreTimeScale(true);
        fadeTween.setOnUpdate(AnimateTimelineFade);
        fadeTween.setOnComplete(OnComplete);

        // Captures unitPersistentID. If the selection changed again before this runs,
        // RedrawUnitActions logs and ignores the stale ID.
        void OnComplete()
        {
            if (IDUtility.IsGameState("combat") && Contexts.sharedInstance.combat.hasSimulationTime)
                OnTimeChange(Contexts.sharedInstance.combat.simulationTime.f);
            lockActionFilling = false;
            RedrawUnitActions(unitPersistentID);

            // Fade icons back in
            spriteTimelineFade.invert = true;
            LTDescr fadeTween = LeanTween.value(ins.spriteTimelineFade.gameObject, ins.timelineFadeLast, 0f, 0.25f);
            fadeTween.setEase(LeanTweenType.easeOutSine);
            fadeTween.setIgnoreTimeScale(true);
            fadeTween.setOnUpdate(AnimateTimelineFade);
        }
    }

    /// <summary>
    /// Updates targeting for the hovered action before storing the time, then redraws the head, the
    /// bars and the heat readout.
    /// </summary>
    public void OnTimeChange(float time)
    {
        UpdateActionTargeting();
        timeTarget = time;
        RedrawTime(time);
    }

    /// <summary>
    /// Converts absolute time to seconds within the shown turn. While simulating, currentTurn has
    /// already advanced, so one turn is subtracted. In planning, the head moves and content stays
    /// fixed. In execution, the head stays at the left and content scrolls left instead. Example:
    /// turn length 5, turn 3, planning at 16.5 s gives timeShown 1.5, head x = 32 + 1.5*128 = 224.
    /// </summary>
    private void RedrawTime(float timeFull)
    {
        bool executionProcessing = Contexts.sharedInstance.combat.Simulating;
        float turnLength = Contexts.sharedInstance.combat.turnLength.i;
        int turnCurrent = Contexts.sharedInstance.combat.currentTurn.i - (executionProcessing ? 1 : 0);
        float timeShown = timeFull - turnCurrent * turnLength;

        float timeHorizontal = (executionProcessing ? 0f : timeShown);
        float timeOffsetHorizontal = (executionProcessing ? -timeShown : 0f);

        CIViewCombatExecution.ins.RedrawTime(timeFull, timeShown, timeVelocity);

        spriteTimelineHead.transform.localPosition = new Vector3(timelineOffsetLeft + timeHorizontal * timelineSecondSize, timelineOffsetBottom, 0f);
        spriteTimelineProgress.fillAmount = (executionProcessing ? 0f : Mathf.Clamp01(timeShown / turnLength));

        // Update positions

        if (!lockActionFilling)
        {
            // Redraw actions
            if (helpersActionsPlanned != null && helpersActionsPlanned.Count > 0)
            {
                foreach (var kvp in helpersActionsPlanned)
                {
                    CIHelperTimelineAction unitAction = kvp.Value;
                    float actionTime = unitAction.startTime;
                    // Bar start relative to the shown turn. During execution, timeOffsetHorizontal
                    // = -timeShown slides it left by the elapsed time.
                    float startTime = unitAction.startTime - turnCurrent * turnLength;

                    // Since there's no movie-style camera scrolling, no need to reposition if there's no offset
                    if (!UtilityMath.RoughlyEqual(timeOffsetHorizontal, 0f))
                    {
                        float horizontalOffset = timelineOffsetLeft + (startTime + timeOffsetHorizontal) * timelineSecondSize;
                        unitAction.transform.localPosition = new Vector3(horizontalOffset, unitAction.transform.localPosition.y);
                    }
                }
            }
        }

        // Scrolls the heat columns with the bars during execution and snaps them back to zero once
        // planning resumes.
        if (executionProcessing)
        {
            float heatPosition = -timeShown * timelineSecondSize;
            spriteCollectionHeat.transform.localPosition = new Vector3(heatPosition, 0f, 0f);
        }
        else if (!UtilityMath.RoughlyEqual(spriteCollectionHeat.transform.localPosition.x, 0f))
        {
            spriteCollectionHeat.transform.localPosition = Vector3.zero;
        }

        bool heatWarningDisplay = false;
        bool heatWarningCritical = false;

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(unitPersistentIDSelectedLast);
        CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
        if (unitPersistent == null || unitCombat == null)
            return;

        // Falls back to a threshold of 100 when the unit's overheat_limit stat is zero or
        // negative, which also keeps the divisions below finite.
        float heatThreshold = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent); if (heatThreshold <= 0f) heatThreshold = 100f;
        // Becomes 0 or 100 depending on whether live heat is above the threshold. It is sent every
        // redraw to the warning_overheat audio parameter.
        float heatAlpha = (unitCombat.heat.f > heatThreshold ? 1f : 0f);
        heatAlpha *= 100f;
        bool heatAlphaValid = UtilityMath.RoughlyEqual(DataShortcuts.sim.overheatTickInterval, 0f);

        if (executionProcessing)
        {
            // Execution shows live heat. The rate is the change since the previous redraw divided
            // by the elapsed time, with a 0.01 s floor so an unchanged time cannot divide by zero.
            float heatCurrent = unitCombat.heat.f;
            
            if (heatCurrent > 0f)
            {
                float heatCurrentDelta = heatCurrent - heatLast;
                heatLast = heatCurrent;

                float timeCurrentDelta = Mathf.Max(timeFull - heatExecutionLastTime, 0.01f);
                heatExecutionLastTime = timeFull;

                float heatChangeRate = heatCurrentDelta / timeCurrentDelta;

                // Shift history forward
                int heatDeltaHistoryLength = heatDeltaHistory.Length;
                // Writes into a five-slot ring buffer and wraps the index. The average always
                // divides by 5, so until five redraws have happened the initial zeros pull it
                // toward 0. Example: rates 10 and 20 alone average to 6.
                heatDeltaHistory[heatDeltaHistoryIndex] = heatChangeRate;
                heatDeltaHistoryIndex++;
                if (heatDeltaHistoryIndex >= heatDeltaHistoryLength)
                    heatDeltaHistoryIndex = 0;

                // Average heat delta
                float heatDeltaAverage = 0f;
                foreach(float deltaValue in heatDeltaHistory)
                    heatDeltaAverage += deltaValue;
                heatDeltaAverage /= heatDeltaHistoryLength;

                // Live overheating comes from the entity's overheating component, not from
                // comparing heat against the threshold.
                bool heatOverheat = unitCombat.hasOverheating;
                heatWarningCritical = heatOverheat;
                bool heatDeltaPositive = heatDeltaAverage > 0f;

                if (hideableHeatCritical.IsVisible() != heatOverheat)
                    hideableHeatCritical.SetVisible(heatOverheat);
                heatWarningDisplay = true;
                barHeatScrub.available = !heatOverheat;
                barHeatScrub.valueRaw = heatCurrent;
                labelHeatScrubPrimary.text = $"      {heatCurrent:F0} [aa][sup]{heatThreshold:F0}";
                labelHeatScrubSecondary.text = $"{(heatDeltaPositive ? "▲" : "▼")} {Mathf.Abs(Mathf.RoundToInt(heatDeltaAverage))}";
                labelHeatScrubSecondary.color = (heatDeltaPositive ? colorHeatDeltaUp : colorHeatDeltaDown);
            }
        }
        else if (heatData != null && heatData.Count > 0)
        {
            // The fixed-step samples store absolute times, so the lookup compares against
            // timeFull. The sub-step branch below compares against timeShown because its samples
            // are relative to the turn.
            if (heatPredictionNew)
            {
                // Keeps the last sample whose start is not after the scrubbed time. The first
                // sample at time 0 is the fallback, and the loop breaks at the first later sample,
                // which relies on the samples being in time order.
                HeatData heatFound = heatData[0];
                for (int i = 0, s = heatData.Count; i < s; i++)
                {
                    HeatData heatCurrent = heatData[i];
                    if (heatCurrent.startTime > timeFull)
                    {
                        break;
                    }
                    heatFound = heatCurrent;
                }

                if (heatFound.heatAccumulated > 0f)
                {
                    if (timelineSecondSize <= 0)
                        timelineSecondSize = 64;
                    // Converts the per-step change into a per-second rate. With subStepLength 8
                    // and 128 px/s a step is 0.0625 s, so a change of 0.5 per step shows as 8 per
                    // second.
                    float stepLengthSeconds = (float)subStepLength / (float)timelineSecondSize;
                    float heatDeltaPerSecond = heatFound.heatChange / stepLengthSeconds;
                    // Overheat here is read from the sample's accumulated overheat time, which
                    // RedrawHeat sets to -1 for non-overheating steps.
                    bool heatOverheat = heatFound.overheatTimeAccumulated >= 0f;
                    heatWarningCritical = heatOverheat;
                    bool heatDeltaPositive = heatDeltaPerSecond > 0f;

                    heatWarningDisplay = true;
                    barHeatScrub.available = !heatOverheat;
                    barHeatScrub.valueRaw = heatFound.heatAccumulated;
                    labelHeatScrubPrimary.text = $"      {heatFound.heatAccumulated:F0} [aa][sup]{heatThreshold:F0}";
                    labelHeatScrubSecondary.text = $"{(heatDeltaPositive ? "▲" : "▼")} {Mathf.Abs(Mathf.RoundToInt(heatDeltaPerSecond))}";
                    labelHeatScrubSecondary.color = (heatDeltaPositive ? colorHeatDeltaUp : colorHeatDeltaDown);

                    if (hideableHeatCritical.IsVisible() != heatOverheat)
                        hideableHeatCritical.SetVisible(heatOverheat);
                }
            }
            else
            {
                // Sub-step variant: same search, but overheat is judged by comparing predicted
                // heat with the threshold, and the bar receives a normalized value.
                HeatData heatFound = heatData[0];
                for (int i = 0, s = heatData.Count; i < s; i++)
                {
                    HeatData heatCurrent = heatData[i];
                    if (heatCurrent.startTime > timeShown)
                    {
                        break;
                    }
                    heatFound = heatCurrent;
                }

                if (heatFound.heatAccumulated > 0f)
                {
                    if (timelineSecondSize <= 0)
                        timelineSecondSize = 64;
                    float stepLengthSeconds = (float)subStepLength / (float)timelineSecondSize;
                    float heatDeltaPerSecond = heatFound.heatChange / stepLengthSeconds;
                    bool heatOverheat = heatFound.heatAccumulated >= heatThreshold;
                    heatWarningCritical = heatOverheat;
                    bool heatDeltaPositive = heatDeltaPerSecond > 0f;

                    heatWarningDisplay = true;
                    barHeatScrub.available = !heatOverheat;
                    barHeatScrub.valueNormalized = heatFound.heatAccumulatedNormalized;
                    labelHeatScrubPrimary.text = heatFound.heatAccumulated.ToString("F0");
                    labelHeatScrubSecondary.text = $"{(heatDeltaPositive ? "▲" : "▼")} {Mathf.Abs(Mathf.RoundToInt(heatDeltaPerSecond))}";
                    labelHeatScrubSecondary.color = (heatDeltaPositive ? colorHeatDeltaUp : colorHeatDeltaDown);

                    if (hideableHeatCritical.IsVisible() != heatOverheat)
                        hideableHeatCritical.SetVisible(heatOverheat);
                }
            }
        }

        AudioUtility.CreateAudioSyncUpdate("warning_overheat", heatAlpha);

        // The loop starts only in planning with a predicted critical step. Once started, it ends
        // as soon as execution begins or the critical state clears.
        if (!heatWarningAudioStarted && !executionProcessing && heatWarningCritical)
        {
            AudioUtility.CreateAudioEvent("ui_warning_overheat_loop_start");
            heatWarningAudioStarted = true;
        }
        else if(heatWarningAudioStarted)
        {
            bool stopLoop = executionProcessing || !heatWarningCritical;
            if (stopLoop)
            {
                heatWarningAudioStarted = false;
                AudioUtility.CreateAudioEvent("ui_warning_overheat_loop_end");
            }
        }

        // Without a sample to show (no positive heat or no data), both heat widgets are hidden.
        // Otherwise the normal widget is shown and the critical one follows the overheat state set
        // above.
        if (!heatWarningDisplay)
        {
            hideableHeatCritical.SetVisible(false);
            hideableHeatNormal.SetVisible(false);
        }
        else
        {
            hideableHeatNormal.SetVisible();
        }
    }

    /// <summary>
    /// Ignores other units. It reuses the bar for a known action ID or creates and registers a new
    /// one, then reconfigures it and refreshes heat and horizon.
    /// </summary>
    public void OnPlannedActionChange(int unitPersistentID, int actionID)
    {
        if (unitPersistentID != unitPersistentIDSelectedLast)
            return;

        CIHelperTimelineAction helper = null;
        if (helpersActionsPlanned.ContainsKey(actionID))
        {
            helper = helpersActionsPlanned[actionID];
        }
        else
        {
            helper = UIHelper.CreateUIObject(prefabAction, holderActions);
            helpersActionsPlanned.Add(actionID, helper);
        }

        if (helper == null)
            return;

        ConfigureActionPlanned(helper, actionID);
        RedrawHeat();
        RedrawTimeHorizon(unitPersistentID);
    }

    /// <summary>
    /// Destroys the bar and drops it from the map before redrawing, so RedrawHeat no longer finds a
    /// helper for the removed action.
    /// </summary>
    public void OnPlannedActionRemoval(int unitPersistentID, int actionID)
    {
        if (unitPersistentID != unitPersistentIDSelectedLast || !helpersActionsPlanned.ContainsKey(actionID))
            return;

        CIHelperTimelineAction helper = helpersActionsPlanned[actionID];
        helpersActionsPlanned.Remove(actionID);
        GameObject.Destroy(helper.gameObject);

        AudioUtility.CreateAudioEvent("ui_unit_deselect");

        RedrawHeat();
        RedrawTimeHorizon(unitPersistentID);

        // Failsafe in case removal of one of the actions removed the last bit of overheat in the timeline
        if (heatWarningAudioStarted)
        {
            heatWarningAudioStarted = false;
            AudioUtility.CreateAudioEvent("ui_warning_overheat_loop_end");
        }
    }

    /// <summary>
    /// Shows the action being painted. Its requested interval is checked against the unit's
    /// existing actions, and on overlap the painted bar is moved either before or after the
    /// blocking action. The overlapped part is marked, and heat is redrawn including the painted
    /// action.
    /// </summary>
    public void OnPaintedActionChange(int unitPersistentID, float startTime, float duration, DataContainerAction actionData)
    {
        if (unitPersistentID != unitPersistentIDSelectedLast)
            return;

        // The painted bar is created once: its painted sprites are on, lock and warning sprites
        // off, it is drawn 20 depth units above planned bars, and its collider is disabled so it
        // cannot take clicks or hover.
        if (helperActionPainted == null)
        {
            helperActionPainted = UIHelper.CreateUIObject(prefabAction, holderActions);
            helperActionPainted.spritePaintedOverlay.gameObject.SetActive(true);
            helperActionPainted.spriteBackgroundPainted.gameObject.SetActive(true);
            helperActionPainted.spriteLock.gameObject.SetActive(false);
            helperActionPainted.spriteBackgroundWarning.gameObject.SetActive(false);

            foreach(var widget in helperActionPainted.widgetsDepthAdjustable)
            {
                widget.depth += 20;
            }

            var buttonCollider = helperActionPainted.button.GetComponent<Collider>();
            if (buttonCollider != null)
            {
                buttonCollider.enabled = false;
            }
        }
        helperActionPainted.gameObject.SetActive(true);

        float turnLength = Contexts.sharedInstance.combat.turnLength.i;
        int turnCurrent = Contexts.sharedInstance.combat.currentTurn.i;
        // Start of the current turn in absolute seconds, used as the earliest allowed position
        // when moving the painted bar before an overlapping action.
        float timeStart = turnLength * turnCurrent;

        CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(unitPersistentID));

        float timeEndOriginal = startTime + duration;
        float overlapStart = startTime;
        float overlapDuration = duration;
        // overlapStart and overlapDuration default to the whole painted interval and are narrowed
        // only when the overlapping action entity can be found.
        bool overlapFound = CombatUIUtility.IsIntervalOverlapped(unitCombat.id.id, actionData, startTime, duration, out int actionIDOverlapping);

        if (overlapFound)
        {
            ActionEntity actionOverlapping = IDUtility.GetActionEntity(actionIDOverlapping);
            if (actionOverlapping != null)
            {
                float startTimeOverlapping = actionOverlapping.startTime.f;
                float durationOverlapping = actionOverlapping.duration.f;
                // Moves the painted action to end where the blocking action starts, if the blocker
                // starts later and the new start stays in this turn. Example: paint 2.0 for 1.0
                // against a blocker at 2.5: start becomes 1.5, and the overlap mark covers 2.5 to
                // 3.0.
                if (startTimeOverlapping > startTime && (startTimeOverlapping - duration) >= timeStart)
                {
                    startTime = startTimeOverlapping - duration;
                    overlapStart = startTimeOverlapping;
                    overlapDuration = (timeEndOriginal) - startTimeOverlapping;
                }
                else
                {
                    // Otherwise the painted action is placed right after the blocker. Example:
                    // blocker 1.5 for 1.0, paint at 2.0: start becomes 2.5, and the overlap mark
                    // covers 2.0 to 2.5.
                    overlapStart = startTime;

                    startTime = startTimeOverlapping + durationOverlapping;
                    overlapDuration = startTime - overlapStart;
                }
            }
        }

        ConfigureActionPainted(helperActionPainted, startTime, duration, actionData, overlapFound, overlapStart, overlapDuration);
        // Locks the warning timeout so UpdateWarningTimeouts leaves the overlap warning under this
        // method's control until OnPaintedActionRemoval.
        warningTimeoutLock = true;
        hideableWarningOverlap.SetVisible(overlapFound);

        RedrawHeat(actionData, startTime, duration);
    }

    /// <summary>
    /// Hides the painted bar (with a sound only if it was visible) and unlocks the warning timeout.
    /// Heat is redrawn without the painted action.
    /// </summary>
    public void OnPaintedActionRemoval()
    {
        if (helperActionPainted != null && helperActionPainted.gameObject.activeSelf)
        {
            helperActionPainted.gameObject.SetActive(false);
            AudioUtility.CreateAudioEvent("ui_unit_deselect");
        }
            
        warningTimeoutLock = false;

        RedrawHeat();
    }

    /// <summary>
    /// Shows the timeline button only in time placement, unit selection and replay. The blocker
    /// overlay covers the timeline in the drawing and targeting modes. Any mode change also cancels
    /// a pending two-click removal.
    /// </summary>
    public void OnModeChange(CombatUIModes mode)
    {
        bool active = mode == CombatUIModes.Time_Placement || mode == CombatUIModes.Unit_Selection || mode == CombatUIModes.Replay;
        if (buttonTimeline.gameObject.activeSelf != active)
        {
            buttonTimeline.gameObject.SetActive(active);
        }

        bool shouldBlockTime =
            mode == CombatUIModes.Path_Drawing || 
            mode == CombatUIModes.Wait_Drawing ||
            mode == CombatUIModes.Targeting_Units ||
            mode == CombatUIModes.Targeting_Locations;

        if (shouldBlockTime != timelineBlockerActive)
        {
            timelineBlockerActive = shouldBlockTime;
            LeanTween.cancelIfTweening(widgetTimelineBlocker.gameObject);
            float target = shouldBlockTime ? 1f : 0f;
            // Tweens from the last recorded progress rather than 0 or 1, so a mode switch
            // mid-animation reverses smoothly. Unscaled time keeps it moving when the game
            // timescale is changed.
            LeanTween.value(widgetTimelineBlocker.gameObject, timelineBlockerProgressLast, target, 0.3f).setOnUpdate(AnimateTimelineBlocker).setIgnoreTimeScale(true);
        }

        replayButton.gameObject.SetActive(CombatReplayHelper.IsReplayAllowed() || mode == CombatUIModes.Replay);

        OnActionRemoveCancel();
    }

    /// <summary>
    /// Maps 0 to 1 onto alpha, fill and a slide from 64 units below to its resting height.
    /// </summary>
    private void AnimateTimelineBlocker(float value)
    {
        timelineBlockerProgressLast = value;

        widgetTimelineBlocker.alpha = value;
        widgetTimelineBlocker.transform.localPosition = new Vector3(200f, (1f - value) * 64f, 0f);

        spriteTimelineBlockerFill.fillAmount = value;
    }

    /// <summary>
    /// Ignored while the simulation runs. Entering replay advances the tutorial from page 0.
    /// Leaving replay advances it twice if it is on page 1, or once from page 2, and unlocks the
    /// replay achievement. The replay state is flipped last.
    /// </summary>
    private void OnReplayToggle()
    {
        if (Contexts.sharedInstance.combat.Simulating)
            return;

        bool replayWasActive = CombatReplayHelper.IsReplayActive();
        if (!replayWasActive)
        {
            CIViewTutorial.ins.AdvanceIfTutorialMatches("combat_intro_04", 0);
        }
        else
        {
            if (CIViewTutorial.ins.IsTutorialMatching("combat_intro_04", 1))
            {
                CIViewTutorial.ins.OnTutorialPageNext();
                CIViewTutorial.ins.OnTutorialPageNext();
            }
            else
            {
                CIViewTutorial.ins.AdvanceIfTutorialMatches("combat_intro_04", 2);
            }

            AchievementHelper.UnlockAchievement("replay");
        }


        CombatReplayHelper.SetReplayActive(!replayWasActive);
    }

    /// <summary>
    /// Swaps the action bars and heat display for the replay holder and the reverse. The label and
    /// icon follow the holder state, and the button hue comes from the off colour while replay is
    /// active and the on colour otherwise.
    /// </summary>
    private void OnReplayActive(bool replayActive)
    {
        holderActions.gameObject.SetActive(!replayActive);
        holderReplay.SetActive(replayActive);
        // Must run after holderReplay.SetActive, because RefreshReplayLabel reads that holder's
        // active state to pick the text.
        RefreshReplayLabel();

        replayIcon.flip = replayActive ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
        replayIcon.spriteName = replayActive ? "icon_arrow_start" : "s_icon_l32_resupply";
        replayIcon.MakePixelPerfect();

        float colorHue = new HSBColor(replayActive ? replayColorForegroundOff : replayColorForegroundOn).h;
        replayButton.OverrideHue(colorHue, true);

        holderHeat.gameObject.SetActive(!replayActive);
        hideableHeatCritical.gameObject.SetActive(!replayActive);
        hideableHeatNormal.gameObject.SetActive(!replayActive);
    }

    /// <summary>
    /// Shows the plan text while the replay holder is active and the replay text otherwise.
    /// </summary>
    private void RefreshReplayLabel()
    {
        replayLabel.text = Txt.Get("ui_combat", holderReplay.activeSelf ? "timeline_button_plan" : "timeline_button_replay");
    }

    /// <summary>
    /// Chooses the playing or paused texts from CombatReplayHelper.playbackActive.
    /// </summary>
    public void RedrawStatusForReplay()
    {
        if (CombatReplayHelper.playbackActive)
        {
            replayLabelStatusHeader.text = Txt.Get("ui_combat", "timeline_status_playing_header");
            replayLabelStatusHint.text = Txt.Get("ui_combat", "timeline_status_playing_desc");
        }
        else
        {
            replayLabelStatusHeader.text = Txt.Get("ui_combat", "timeline_status_paused_header");
            replayLabelStatusHint.text = Txt.Get("ui_combat", "timeline_status_paused_desc");
        }
    }

    /// <summary>
    /// Turns mouse hover over the timeline into a scrub time. It passes only outside the CombatMain
    /// block when the combat_intro_04 tutorial runs, and only in the selection, placement or replay
    /// modes with prediction enabled and no gamepad. Replay sets playback time directly. Placement
    /// clamps the painted start and repaints it. Other modes just push the prediction target.
    /// </summary>
    private void UpdateScrubbing()
    {
        CombatContext combat = Contexts.sharedInstance.combat;
        InputContext inputContext = Contexts.sharedInstance.input;

        if (!InputHelper.IsInputAvailableInContext("CombatMain"))
        {
            if (!CIViewTutorial.ins.IsTutorialMatching("combat_intro_04"))
                return;
        }

        if (!CombatUIUtility.IsCombatUISafe())
            return;

        bool unitSelectionToggleAvailable =
            inputContext.combatUIMode.e == CombatUIModes.Unit_Selection ||
            inputContext.combatUIMode.e == CombatUIModes.Time_Placement ||
            inputContext.combatUIMode.e == CombatUIModes.Replay;

        if (!unitSelectionToggleAvailable)
            return;

        if (!ScenarioUtility.predictionEnabled)
            return;

        if (InputHelper.gamepad)
            return;

        // Reports hover to the execution view before the hover checks, so it also learns when the
        // pointer leaves.
        CIViewCombatExecution.ins.OnTimelineHover(hoverableTimeline.isHoveredOver);

        // Returns when not hovered, during execution (statusUpdated false) or during in-world
        // scrubbing (statusOverride true).
        if (!hoverableTimeline.isHoveredOver || !hoverableTimeline.statusUpdated || hoverableTimeline.statusOverride)
            return;

        float turnLength = Contexts.sharedInstance.combat.turnLength.i;
        int turnCurrent = Contexts.sharedInstance.combat.currentTurn.i;
        float timeOffset = turnLength * turnCurrent;
        // Pointer x relative to the timeline's left edge and margin. Example: 288 px in, with a 32
        // margin and 128 px/s, is 2.0 s into the turn. That is clamped to 0 to turnLength, then
        // turned absolute by adding the turn start.
        float localPos = hoverableTimeline.positionInUI.x - hoverableTimeline.cornerBottomLeft.x - timelineOffsetLeft;
        float timeTargetPrelim = Mathf.Clamp(localPos / timelineSecondSize, 0f, turnLength) + timeOffset;

        if (CombatReplayHelper.IsReplayActive())
        {
            CombatReplayHelper.SetPlaybackTimeFromUI(timeTargetPrelim);
            OnTimeChange(timeTargetPrelim);
        }
        else
        {
            // Outside replay the scrub time is limited to the current turn by CombatUtilities
            // before any placement-specific limits.
            timeTargetPrelim = CombatUtilities.ClampTimeInCurrentTurn(timeTargetPrelim);

            if (inputContext.combatUIMode.e == CombatUIModes.Time_Placement)
            {
                CombatEntity unit = IDUtility.GetCombatEntity(combat.unitSelected.id);
                var persistentEntity = IDUtility.GetLinkedPersistentEntity(unit);

                if (unit != null && persistentEntity != null && inputContext.hasSelectedAction)
                {
                    DataContainerAction action = DataMultiLinker<DataContainerAction>.GetEntry(inputContext.selectedAction.lookupKey);
                    if (action != null)
                    {
                        float duration = CombatUIUtility.GetPaintedTimePlacementDuration();
                        float startCurrent = turnCurrent * turnLength;
                        float startMin = startCurrent;
                        // Double and primary-track actions cannot start before the last action
                        // already on those tracks; secondary-track actions may start anywhere from
                        // the turn start. Every start is capped at turn start plus
                        // maxActionTimePlacement.
                        if (action.dataCore.trackType == TrackType.Double)
                        {
                            startMin = ActionUtility.GetLastActionTime(unit, false);
                        }
                        else if (action.dataCore.trackType == TrackType.Primary)
                        {
                            startMin = ActionUtility.GetLastActionTime(unit, true);
                        }

                        timeTargetPrelim = Mathf.Clamp(timeTargetPrelim, startMin, startCurrent + DataShortcuts.sim.maxActionTimePlacement);
                        // Writes the prediction target only when it moved by more than 0.001 s,
                        // avoiding a component replace every frame while the mouse is still.
                        if (!UtilityMath.RoughlyEqual(timeTargetPrelim, timeTarget, 0.001f))
                        {
                            timeTarget = timeTargetPrelim;
                            combat.ReplacePredictionTimeTarget(timeTargetPrelim);
                        }
                            
                        // Repainted on every hovered frame even when the time did not change, so
                        // overlap handling and heat always reflect the current placement.
                        OnPaintedActionChange(persistentEntity.id.id, timeTargetPrelim, duration, action);
                    }
                }
            }
            else
            {
                if (!UtilityMath.RoughlyEqual(timeTargetPrelim, timeTarget, 0.001f))
                {
                    timeTarget = timeTargetPrelim;
                    combat.ReplacePredictionTimeTarget(timeTargetPrelim);
                }
            }
        }
    }

    /// <summary>
    /// Derives the time_scrub audio parameter and timeVelocity from how far the scrub target moved
    /// this frame. The target is clamped to at most 5 s ahead of the current simulation time.
    /// </summary>
    private void UpdateTimeVelocityForAudio()
    {
        if (!CombatUIUtility.IsCombatUISafe())
            return;

        CombatContext combat = Contexts.sharedInstance.combat;

        float timeCurrent = (combat.hasSimulationTime ? combat.simulationTime.f : 0f);
        float timeTargetClamped = Mathf.Clamp(timeTarget, timeCurrent, timeCurrent + 5f);

        // The raw value is the target change times delta time times the scale, then pulled toward
        // 0 by delta time times scale times decay. Example at 0.02 s delta, scale 1e6, decay 1: a
        // 2 s jump gives 40000 - 20000 = 20000. With those defaults, any change under 1 s in a
        // frame gives 0.
        scrubAudioOutputTarget = (timeTargetClamped - scrubAudioTargetLast) * TimeCustom.unscaledDeltaTime * scrubAudioOutputScale;
        scrubAudioOutputTarget = Mathf.MoveTowards(scrubAudioOutputTarget, 0f, TimeCustom.unscaledDeltaTime * scrubAudioOutputScale * scrubAudioDecaySpeed);
        scrubAudioTargetLast = timeTargetClamped;

        // Avoid jitter when waiting on a constant value
        bool dampSkipped = false;
        if (Mathf.Abs(scrubAudioOutput - scrubAudioOutputTarget) <= 0.005f)
        {
            scrubAudioOutput = scrubAudioOutputTarget;
            scrubAudioDampVelocity = 0f;
            dampSkipped = true;
        }
        else
        {
            // Smooths toward the target on unscaled time, so scrub audio responds while the game
            // timescale is changed.
            scrubAudioOutput = Mathf.SmoothDamp(scrubAudioOutput, scrubAudioOutputTarget, ref scrubAudioDampVelocity, scrubAudioDampTime, scrubAudioMaxSpeed, TimeCustom.unscaledDeltaTime);
        }

        // Fed to CIViewCombatExecution through RedrawTime.
        timeVelocity = scrubAudioOutput * 1f;

        if (scrubAudioOutput < scrubAudioOutputPeaks.x)
        {
            scrubAudioOutputPeaks = new Vector2(scrubAudioOutput, scrubAudioOutputPeaks.y);
        }

        if (scrubAudioOutput > scrubAudioOutputPeaks.y)
        {
            scrubAudioOutputPeaks = new Vector2(scrubAudioOutputPeaks.x, scrubAudioOutput);
        }

        // Sends only the clamped value, and only when it changed noticeably or the smoothing was
        // just snapped. Without the snap case, a final settle to exactly the target could go
        // unsent.
        float scrubAudioOutputValue = Mathf.Clamp(scrubAudioOutput, scrubAudioOutputLimits.x, scrubAudioOutputLimits.y);
        if (dampSkipped || !UtilityMath.RoughlyEqual(scrubAudioOutputLast, scrubAudioOutputValue))
        {
            scrubAudioOutputLast = scrubAudioOutputValue;
            AudioUtility.CreateAudioSyncUpdate($"time_scrub", scrubAudioOutputValue);
        }
    }

    /// <summary>
    /// Rebuilds all bars for the selected unit from its action entities, skipping extrapolated
    /// movement. It sizes the heat bar to threshold plus buffer and clears any pending removal,
    /// then redraws heat, the collider list and the horizon. A mismatched ID is logged and ignored.
    /// </summary>
    public void RedrawUnitActions(int unitPersistentID)
    {
        if (unitPersistentID != unitPersistentIDSelectedLast)
        {
            Debug.Log($"Cancelling redraw of actions due to mismatched IDs: {unitPersistentID} is not equal to last selection {unitPersistentIDSelectedLast}");
            return;
        }

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);
        CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
        if (unitPersistent == null || unitCombat == null)
            return;

        // Destroys the helper objects before clearing the map, so no bar of the previous unit is
        // left behind.
        UtilityGameObjects.ClearChildren(holderActions.gameObject);
        helpersActionsPlanned.Clear();

        foreach (ActionEntity action in ContextsExtensions.GetEntitiesWithActionOwner(Contexts.sharedInstance.action, unitCombat.id.id))
        {
            if (action.hasStartTime && action.hasDuration && !action.isMovementExtrapolated)
            {
                int actionID = action.id.id;
                var helper = UIHelper.CreateUIObject(prefabAction, holderActions);
                ConfigureActionPlanned(helper, actionID);
                helpersActionsPlanned.Add(actionID, helper);
            }
        }

        float barThreshold = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent);
        float barOverflowAddition = DataHelperStats.GetCachedStatForUnit("overheat_buffer", unitPersistent);
        // The bar limit is at least 1. Example: limit 100 and buffer 50 give 150, and the
        // threshold marker sits at 4 + fillHeight * 100/150, two thirds up the fill.
        float barValueLimit = Mathf.Max(1f, barThreshold + barOverflowAddition);

        barHeatScrub.valueLimit = barValueLimit;
        UtilityTransform.SetPositionLocalY(spriteHeatThreshold.transform, 4f + (spriteHeatFill.height * barThreshold) / barValueLimit);

        if (idOfActionToRemoveLast != IDUtility.invalidID)
        {
            idOfActionToRemoveLast = IDUtility.invalidID;
        }

        RedrawHeat();
        RefreshColliderList();
        RedrawTimeHorizon(unitCombat);
    }

    private void RedrawTimeHorizon(int unitPersistentID)
    {
        var unitCombat = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(unitPersistentID));
        RedrawTimeHorizon(unitCombat);
    }

    /// <summary>
    /// Shows the horizon widget only when the unit has a prediction horizon under 5 s. The widget
    /// is 32 plus the unseen seconds times pixels per second wide. Example: horizon 3 s at 128 px/s
    /// gives 32 + 2*128 = 288.
    /// </summary>
    private void RedrawTimeHorizon(CombatEntity unitCombat)
    {
        float unitTimeHorizon = 5f;
        bool unitTimeHorizonValid = false;
        if (unitCombat != null &&
            unitCombat.hasPredictionTimeHorizon)
        {
            unitTimeHorizon = Mathf.Clamp(unitCombat.predictionTimeHorizon.f, 0f, 5f);
            unitTimeHorizonValid = unitTimeHorizon < 5f;
        }

        widgetPredictionHorizon.gameObject.SetActive(unitTimeHorizonValid);
        widgetPredictionHorizon.width = Mathf.RoundToInt(32 + (5 - unitTimeHorizon) * timelineSecondSize);
    }

    /// <summary>
    /// Places and styles a planned action's bar from its entity, and wires the click, right-click,
    /// hover and drag callbacks with the action ID. It returns without changes for extrapolated
    /// movement or actions lacking start time or duration.
    /// </summary>
    public void ConfigureActionPlanned(CIHelperTimelineAction helper, int actionID)
    {
        ActionEntity action = IDUtility.GetActionEntity(actionID);
        if (action.isMovementExtrapolated || !action.hasStartTime || !action.hasDuration)
            return;

        int trackID = (action.isOnPrimaryTrack ? 0 : 1);
        int turnCurrent = Contexts.sharedInstance.combat.currentTurn.i;
        int turnLength = Contexts.sharedInstance.combat.turnLength.i;

        // Start relative to the current turn. Bars of actions begun in an earlier turn therefore
        // get a negative x.
        float timeStart = action.startTime.f - turnCurrent * turnLength;

        Color color = action.dataLinkActionUI.data.color;
        string icon = action.dataLinkActionUI.data.icon;

        bool doubleTrack = action.isOnPrimaryTrack && action.isOnSecondaryTrack;

        float horizontalStart = timelineOffsetLeft + timeStart * timelineSecondSize;
        float verticalPos = timelineOffsetBottom + timelineLineHeight + trackID * timelineLineHeight + (doubleTrack ? 16 : 0);

        int width = Mathf.RoundToInt(action.duration.f * timelineSecondSize);
        int height = (doubleTrack ? 64 : 32);

        helper.transform.localPosition = new Vector3(horizontalStart, verticalPos, 0f);
        helper.widget.SetDimensions(width, height);
        helper.label.text = action.dataLinkActionUI.data.textName;
        helper.spriteBackground.color = helper.spriteBackgroundWarning.color = color;
        helper.spriteIcon.spriteName = icon;
        helper.spriteLock.gameObject.SetActive(action.isLocked);
        helper.spriteBackgroundWarning.gameObject.SetActive(action.isLocked);
        helper.startTime = action.startTime.f;
        helper.duration = action.duration.f;

        CIButton buttonAction = helper.button;
        buttonAction.callbackOnClick = new UICallback(OnActionClickPrimary, actionID);
        buttonAction.callbackOnClickSecondary = new UICallback(OnActionRemoval, actionID);
        buttonAction.callbackOnHoverStart = new UICallback(OnActionHoverStart, actionID);
        buttonAction.callbackOnHoverEnd = new UICallback(OnActionHoverEnd);

        // Drag callbacks carry themselves as argumentObject, so OnActionDrag can read the action
        // ID and the drag offset (argumentFloat) from the same UICallback instance.
        buttonAction.callbackOnDragHorizontal = new UICallback(OnActionDrag, null);
        buttonAction.callbackOnDragHorizontal.argumentInt = actionID;
        buttonAction.callbackOnDragHorizontal.argumentObject = buttonAction.callbackOnDragHorizontal;
        buttonAction.callbackOnDragEnd = new UICallback(OnActionDragEnd, null);
        buttonAction.callbackOnDragEnd.argumentInt = actionID;
        buttonAction.callbackOnDragEnd.argumentObject = buttonAction.callbackOnDragEnd;

        buttonAction.tooltipUsed = true;
        buttonAction.tooltipFromLibrary = false;
        buttonAction.tooltipColorCustom = true;
        buttonAction.tooltipColor = color.WithAlpha(0.5f);
        buttonAction.tooltipHeader = $"[sp={icon}] {action.dataLinkActionUI.data.textName}";
        buttonAction.tooltipContent = action.dataLinkActionUI.data.textDesc;
        buttonAction.tooltipOffset = new Vector3(-6f, (action.isOnPrimaryTrack && action.isOnSecondaryTrack ? 40f : 24f), 0f);
        // For bars starting left of the origin, the tooltip is shifted right by the overhang so it
        // stays at the visible part.
        if (horizontalStart < 0)
            buttonAction.tooltipOffset += new Vector3(-horizontalStart, 0f, 0f);
    }

    /// <summary>
    /// Places the painted bar like a planned one but from action data instead of an entity. Its
    /// start is clamped to turn start to turn start plus maxActionTimePlacement. The overlap sprite
    /// is positioned relative to the bar's own left edge and shown only when an overlap is
    /// reported.
    /// </summary>
    public void ConfigureActionPainted(CIHelperTimelineAction helper, float startTime, float duration, DataContainerAction actionData, bool showOverlap, float overlapStart, float overlapDuration)
    {
        int turnCurrent = Contexts.sharedInstance.combat.currentTurn.i;
        int turnLength = Contexts.sharedInstance.combat.turnLength.i;

        float timeStart = turnCurrent * turnLength;
        float timeEnd = timeStart + DataShortcuts.sim.maxActionTimePlacement;
        startTime = Mathf.Clamp(startTime, timeStart, timeEnd);

        float startDisplay = startTime - timeStart;

        // Double and primary-track actions paint on track 0. Only double-track ones get the taller
        // two-row height.
        bool paintingSingleTrack = actionData.dataCore.trackType == TrackType.Double || actionData.dataCore.trackType == TrackType.Primary;
        int trackID = (paintingSingleTrack ? 0 : 1);

        Color color = actionData.dataUI.color;
        string icon = actionData.dataUI.icon;

        bool doubleTrack = actionData.dataCore.trackType == TrackType.Double;

        float horizontalStart = timelineOffsetLeft + startDisplay * timelineSecondSize;
        float verticalPos = timelineOffsetBottom + timelineLineHeight + trackID * timelineLineHeight + (doubleTrack ? 16 : 0);

        int width = Mathf.RoundToInt(duration * timelineSecondSize);
        int height = (doubleTrack ? 64 : 32);

        helper.transform.localPosition = new Vector3(horizontalStart, verticalPos, 0f);
        helper.widget.SetDimensions(width, height);
        helper.label.text = DataManagerText.GetText("combat_actions", actionData.key + "_name");
        helper.spriteBackground.color = color;
        helper.spriteIcon.spriteName = icon;
        helper.startTime = startTime;
        helper.duration = duration;

        var spriteOverlap = helper.spriteBackgroundOverlap;
        if(!showOverlap)
        {
            if (spriteOverlap.gameObject.activeSelf)
                spriteOverlap.gameObject.SetActive(false);
        }
        else
        {
            if (!spriteOverlap.gameObject.activeSelf)
                spriteOverlap.gameObject.SetActive(true);

            float overlapStartDisplay = overlapStart - timeStart;
            // Overlap x is its timeline position minus the bar's own position, because the sprite
            // is a child of the bar. Example: bar at 1.5 s and overlap at 2.5 s at 128 px/s gives
            // 128.
            float overlapOffsetLeft = timelineOffsetLeft + overlapStartDisplay * timelineSecondSize - horizontalStart;

            spriteOverlap.transform.localPosition = new Vector3(overlapOffsetLeft, 0f, 0f);
            spriteOverlap.width = Mathf.RoundToInt(overlapDuration * timelineSecondSize);
        }

        // Replaces the planned-action drag callbacks with ones that do nothing, so the painted bar
        // cannot be dragged.
        helper.button.callbackOnDragHorizontal = new UICallback(OnActionDragPainted);
        helper.button.callbackOnDragEnd = new UICallback(OnActionDragEndPainted);
    }

    /// <summary>
    /// Plays the selection sound only if the action is usable. Movement actions need a movement
    /// path; other actions need an owner with a projected position.
    /// </summary>
    public static void OnActionSelected(int actionID)
    {
        if (!CombatUIUtility.IsCombatUISafe())
            return;

        CombatContext combat = Contexts.sharedInstance.combat;

        ActionEntity action = IDUtility.GetActionEntity(actionID);
        if (action == null)
            return;

        if (action.hasDataLinkActionMovement)
        {
            if (!action.hasMovementPath)
                return;

            Vector3 start = action.movementPath.points[0];
            Vector3 end = action.movementPath.points[action.movementPath.points.Count - 1];
            Vector3 mid = (start + end) / 2f;
        }
        else
        {
            CombatEntity target = (action.hasActionOwner ? combat.GetEntityWithId(action.actionOwner.combatID) : null);
            if (target == null || !target.hasProjectedPosition)
                return;

            Vector3 start = target.projectedPosition.v;
        }

        AudioUtility.CreateAudioEvent("ui_select_action");
    }

    /// <summary>
    /// A click on a known bar finishes time placement while placing, or selects the action in unit
    /// selection.
    /// </summary>
    private void OnActionClickPrimary(int actionID)
    {
        if (!CombatUIUtility.IsCombatUISafe())
            return;

        if (!helpersActionsPlanned.ContainsKey(actionID))
            return;

        CombatUIModes mode = Contexts.sharedInstance.input.combatUIMode.e;
        if (mode == CombatUIModes.Time_Placement)
        {
            CombatUIUtility.AttemptToFinishTimePlacement();
        }
        else if (mode == CombatUIModes.Unit_Selection)
        {
            OnActionSelected(actionID);
        }
    }

    /// <summary>
    /// Recomputes targeting data for the hovered targeting-type action at the prediction time. It
    /// does nothing while simulating, during replay, without a hover, or past the owner's
    /// prediction horizon.
    /// </summary>
    private void UpdateActionTargeting()
    {
        if (Contexts.sharedInstance.combat.Simulating)
            return;

        if (CombatReplayHelper.IsReplayActive())
            return;

        if (!actionHovered || actionHoveredID == IDUtility.invalidID)
            return;

        ActionEntity action = IDUtility.GetActionEntity(actionHoveredID);
        if (action == null)
            return;
        
        if (!action.hasDataKeyAction)
            return;

        var actionData = DataMultiLinker<DataContainerAction>.GetEntry(action.dataKeyAction.s);
        if (actionData.dataCore.paintingType != PaintingType.Targeting)
            return;

        CombatEntity unit = IDUtility.GetCombatEntity(action.actionOwner.combatID);
        var persistentEntity = IDUtility.GetLinkedPersistentEntity(unit);
        if (unit == null || persistentEntity == null)
            return;

        CombatContext combat = Contexts.sharedInstance.combat;
        float predictionTime = combat.predictionTime.f;
        // Beyond the unit's prediction horizon the projected positions are not used, so targeting
        // stops there.
        if (unit.hasPredictionTimeHorizon)
        {
            float simulationTime = combat.simulationTime.f;
            if (predictionTime > simulationTime + unit.predictionTimeHorizon.f)
                return;
        }

        // Search for target

        Vector3 targetPoint = CombatUtilities.GetTargetPointFinal(predictionTime, unit.GetCenterPointProjected(), action, out Vector3 targetOffset);
        targetPoint += targetOffset;

        // Use specified entity as target destination, if applicable
        if (action.hasTargetedEntity)
        {
            CombatEntity unitTarget = IDUtility.GetCombatEntity(action.targetedEntity.combatID);
            if (unitTarget != null)
            {
                targetPoint = unitTarget.GetCenterPointProjected();
            }
        }

        Vector3 targetPointFinal = targetPoint;

        // Calculating scatter requires additional info

        EquipmentEntity equipment = action.hasActiveEquipmentPart ? IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID) : null;
        // Scatter and falloff need an equipment part with a primary activation subsystem. Without
        // one, no effectiveness is computed.
        if (equipment == null || !equipment.hasPrimaryActivationSubsystem)
            return;

        DataContainerSubsystem subsystemData = IDUtility.GetEquipmentEntity(equipment.primaryActivationSubsystem.equipmentID)?.dataLinkSubsystem.data;
        DataBlockSubsystemProjectile_V2 projectileData = subsystemData?.projectileProcessed;

        PhantomBrigade.Game.EffectivenessData dataEffectiveness = equipment.effectivenessData;
        float angleScatter = ActionUtility.GetScatterAngleAtTime(unit, equipment, Contexts.sharedInstance.combat.predictionTime.f);
        bool showFalloff = (projectileData?.falloff?.curve != null) || projectileData?.falloffGlobal != null;
        bool missileFlight = (projectileData?.guidanceData != null);

        // Calculate future effectiveness

        Vector3 unitPosition = unit.projectedPosition.v;
        Vector3 unitCenter = unitPosition + unit.GetCenterOffset();
        // Distance is measured from the unit's projected position, not its centre, and is passed
        // with the part's min and max range into the effectiveness lookup.
        float distance = Vector3.Distance(targetPointFinal, unitPosition);

        float distanceMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", equipment);
        float distanceMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", equipment);

        DataHelperStats.GetEffectivenessAtDistance(projectileData, distance, angleScatter, distanceMin, distanceMax, false, out float dataEffectivenessDamage, out float dataEffectivenessAccuracy);

        // Charges
        float penetrationCharges = DataHelperStats.GetCachedStatForPart("wpn_penetration_charges", equipment);

        // Targeting trajectory
        DataBlockUITrajectory trajectory = projectileData?.uiTrajectory;

        // Time stuff
        float absolutePredictionTime = predictionTime;
        // The prediction time is pushed later by the projectile's average speed value when it is
        // positive.
        if (projectileData?.uiSpeedAverage != null && projectileData.uiSpeedAverage.f > 0f)
        {
            absolutePredictionTime += projectileData.uiSpeedAverage.f;
        }

        bool displayDecalPrediction = ActionProjectionSystem.displayDecalPrediction;
    }

    /// <summary>
    /// Records the action under the world-space pointer for UpdateActionTargeting.
    /// </summary>
    public void OnActionIntersectStart(int actionID)
    {
        actionHoveredID = actionID;
        actionHovered = true;
    }

    public void OnActionIntersectEnd()
    {
        actionHovered = false;
        actionHoveredID = IDUtility.invalidID;
    }

    /// <summary>
    /// Only in unit selection. Skips actions at or beyond the selected unit's prediction horizon.
    /// For an action using a non-core equipment socket it opens that part's info. It also
    /// highlights the action's targeted unit.
    /// </summary>
    public void OnActionHoverStart(int actionID)
    {
        if (Contexts.sharedInstance.input.combatUIMode.e != CombatUIModes.Unit_Selection)
            return;

        ActionEntity action = IDUtility.GetActionEntity(actionID);
        if (action == null || !action.hasDataLinkAction)
            return;

        int selectedUnitID = (Contexts.sharedInstance.combat.hasUnitSelected ? Contexts.sharedInstance.combat.unitSelected.id : IDUtility.invalidID);
        CombatEntity unit = IDUtility.GetCombatEntity(selectedUnitID);
        var persistentEntity = IDUtility.GetLinkedPersistentEntity(unit);

        if (unit.hasPredictionTimeHorizon)
        {
            CombatContext combat = Contexts.sharedInstance.combat;
            float simulationTime = combat.simulationTime.f;
            float predictionTimeLimit = simulationTime + unit.predictionTimeHorizon.f;
            // The hover is dropped if either the current prediction time or the action's own start
            // lies at or past simulation time plus the horizon.
            if (combat.predictionTime.f >= predictionTimeLimit || action.startTime.f >= predictionTimeLimit)
                return;
        }

        AudioUtility.CreateAudioEvent("ui_unit_action_hover_on");

        var actionData = action.dataLinkAction.data;
        if (actionData.dataEquipment != null && actionData.dataEquipment.partUsed && actionData.dataEquipment.partSocket != "core")
        {
            var equipment = EquipmentUtility.GetPartInUnit(persistentEntity, actionData.dataEquipment.partSocket);
            if (equipment != null)
                CIViewBaseCustomizationInfo.ins.OnPartRefresh(equipment.id.id, null, false, true, false);
        }

        OnActionHoverTargetCheck(action);
    }

    /// <summary>
    /// Highlights the targeted unit on the timeline UI only in planning and unit selection, and
    /// only for a positioned target not tagged flag_untargetable.
    /// </summary>
    private void OnActionHoverTargetCheck(ActionEntity action)
    {
        if (action == null || !action.hasTargetedEntity)
            return;

        if (Contexts.sharedInstance.combat.Simulating)
            return;

        if (Contexts.sharedInstance.input.combatUIMode.e != CombatUIModes.Unit_Selection)
            return;

        CombatEntity unitTarget = IDUtility.GetCombatEntity(action.targetedEntity.combatID);
        if (unitTarget == null || !unitTarget.hasPosition || ScenarioUtility.IsUnitTagged(unitTarget, "flag_untargetable"))
            return;

        CombatUITargeting.OnTimelineUI(unitTarget.id.id);
    }

    /// <summary>
    /// Undoes the hover effects: unpins and exits the part info view and clears the timeline target
    /// highlight.
    /// </summary>
    public void OnActionHoverEnd()
    {
        if (Contexts.sharedInstance.input.combatUIMode.e != CombatUIModes.Unit_Selection)
            return;

        AudioUtility.CreateAudioEvent("ui_unit_action_hover_off");

        var baseDisplay = CIViewBaseCustomizationInfo.ins;
        baseDisplay.UnpinEverything();
        baseDisplay.TryExit(null);

        CombatUITargeting.OnTimelineUI(IDUtility.invalidID);
    }

    private void OnActionDragPainted()
    {
    }

    private void OnActionDragEndPainted()
    {
    }

    /// <summary>
    /// Moves a planned action by the horizontal drag offset. It requires a known bar, no visible
    /// painted bar, a player-controllable owner, a start in the current turn or later, and the drag
    /// feature unlocked for primary-track actions. The first drag call takes the region snapshot
    /// that later calls adjust.
    /// </summary>
    private void OnActionDrag(object callbackAsObject)
    {
        if (!CombatUIUtility.IsCombatUISafe())
            return;

        // Make sure interaction is valid

        if (!(callbackAsObject is UICallback))
            return;

        UICallback callback = (UICallback)callbackAsObject;
        int actionID = callback.argumentInt;
        float offsetLeft = callback.argumentFloat;

        if (!helpersActionsPlanned.ContainsKey(actionID))
            return;

        // While an action is being painted, planned bars cannot be dragged.
        if (helperActionPainted != null && helperActionPainted.gameObject.activeInHierarchy)
            return;

        ActionEntity actionDragged = IDUtility.GetActionEntity(actionID);
        if (actionDragged == null || !actionDragged.hasActionOwner)
            return;

        // Make sure target is controllable and the drag point is in the future

        CombatEntity unit = IDUtility.GetCombatEntity(actionDragged.actionOwner.combatID);
        if (unit == null || !CombatUIUtility.IsUnitPlayerControllable(unit))
            return;

        var combat = Contexts.sharedInstance.combat;
        
        float actionStartTime = actionDragged.startTime.f;
        float actionDuration = actionDragged.duration.f;
        float turnCurrent = combat.currentTurn.i;
        float turnLength = combat.turnLength.i;
        float timelineStart = (float)turnLength * turnCurrent;
        // Actions started in an earlier turn keep their place.
        if (actionStartTime < timelineStart)
            return;

        // Check if feature is unlocked

        if (actionDragged.isOnPrimaryTrack && !OverworldUtility.IsFeatureUnlocked("feature_combat_action_drag"))
            return;

        // Snapshots the regions once per drag. OnActionDragEnd clears the flag, so the next drag
        // takes a fresh snapshot.
        if (!timelineRegionDragged)
        {
            timelineRegionDragged = true;
            RefreshTimelineRegions(actionID);
            if (timelineRegionLogging)
                Debug.Log($"Starting drag of action {IDUtility.ToLog(actionDragged)} ({actionDragged.dataKeyAction.s}) | Interval: {timelineRegionSelected.startTime:0.##}-{timelineRegionSelected.endTime:0.##} | Duration: {timelineRegionSelected.duration:0.##}");
        }

        float startTimeDisplayed = actionDragged.startTime.f - timelineStart;
        float startHorizontalRaw = timelineOffsetLeft + startTimeDisplayed * timelineSecondSize;
        // Works out to the action start plus offsetLeft divided by pixels per second, because the
        // pixel terms cancel. Example: turn start 10, action 11.5, 128 px/s, offset 64 px: start
        // 12.0 and offset 0.5. The start is then kept at or after the turn start.
        float startTimeRaw = (startHorizontalRaw + offsetLeft - timelineOffsetLeft) / timelineSecondSize + timelineStart;
        float startTime = Mathf.Max(startTimeRaw, timelineStart);
        float offset = startTime - actionDragged.startTime.f;
        AdjustTimelineRegions(actionID, startTime, offset, true, 0);
    }

    /// <summary>
    /// Queues a re-run of region adjustment for an action whose start time was set elsewhere,
    /// delayed two frames. A later call before the delay ends replaces the queued ID.
    /// </summary>
    public void OnActionPlacementForceUpdate(ActionEntity action)
    {
        if (action == null || action.isDisposed || action.isDestroyed || !action.hasStartTime)
            return;

        int actionID = action.id.id;
        actionIDQueuedForceUpdate = actionID;
        Co.DelayFrames(2, OnActionPlacementForceUpdateDelayed);
    }

    /// <summary>
    /// Rechecks the action after the delay and clears the queue only if it is still valid. It
    /// rebuilds the snapshot and resolves overlaps around the action's current start.
    /// </summary>
    private void OnActionPlacementForceUpdateDelayed()
    {
        int actionID = actionIDQueuedForceUpdate;
        ActionEntity action = IDUtility.GetActionEntity(actionID);

        if (action == null || action.isDisposed || action.isDestroyed || !action.hasStartTime)
            return;

        actionIDQueuedForceUpdate = IDUtility.invalidID;
        RefreshTimelineRegions(actionID);
        ForceUpdateTimelineRegions(actionID, action.startTime.f);
    }

    /// <summary>
    /// Ends the drag. The action start times were already written during the drag.
    /// </summary>
    private void OnActionDragEnd(object callbackAsObject)
    {
        if (timelineRegionDragged)
        {
            timelineRegionDragged = false;
        }
    }

    /// <summary>
    /// Snapshots the selected combat unit's actions that have a positive duration and end at or
    /// after the turn start, sorted by start time. The same copies fill both lists, and the chosen
    /// action is kept in timelineRegionSelected. An action is locked when it has started and began
    /// before this turn.
    /// </summary>
    private void RefreshTimelineRegions(int actionIDSelected)
    {
        // The main logic we care about here is which actions are on which track, where they're located on the timeline and
        // which ones have specific limitations (wait actions)

        timelineRegions.Clear();
        timelineRegionsModified.Clear();
        timelineRegionSelected = new TimelineRegion();

        CombatEntity unit = IDUtility.GetSelectedCombatEntity();
        if (unit == null)
            return;

        var combat = Contexts.sharedInstance.combat;
        float turnCurrent = combat.currentTurn.i;
        float turnLength = combat.turnLength.i;
        float timelineStart = turnLength * turnCurrent;
        
        foreach (ActionEntity actionUnit in ContextsExtensions.GetEntitiesWithActionOwner(Contexts.sharedInstance.action, unit.id.id))
        {
            if (actionUnit.isDisposed || actionUnit.isDestroyed)
                continue;

            float startTime = actionUnit.startTime.f;
            float duration = actionUnit.duration.f;
            float endTime = startTime + duration;

            if (duration <= 0f)
                continue;

            if (endTime >= timelineStart)
            {
                var region = new TimelineRegion()
                {
                    startTime = startTime,
                    duration = duration,
                    offset = 0f,
                    actionID = actionUnit.id.id,
                    actionKey = actionUnit.dataKeyAction.s,
                    wait = actionUnit.dataLinkAction.data.dataCore.paintingType == PaintingType.Wait,
                    changed = false,
                    primary = actionUnit.isOnPrimaryTrack,
                    secondary = actionUnit.isOnSecondaryTrack,
                    locked = actionUnit.isStarted && startTime < timelineStart
                };
                timelineRegions.Add(region);

                if (actionIDSelected == actionUnit.id.id)
                {
                    timelineRegionSelected = region;
                }
            }
        }

        timelineRegions.Sort((x, y) => { return x.startTime.CompareTo(y.startTime); });
        timelineRegionsModified.AddRange(timelineRegions);
    }

    /// <summary>
    /// Applies a drag of the selected region and pushes overlapped regions on shared tracks. When
    /// the timelineAdjustmentPatchUsed setting is on, a top-level call with correction allowed goes
    /// to AdjustTimelineRegionsPatch. Otherwise this iterative algorithm runs: reset, shift
    /// neighbours in the drag direction, then recurse to fix starts before locked regions or the
    /// turn start and the last start after the placement limit. Start times are written only when
    /// no correction is needed.
    /// </summary>
    private void AdjustTimelineRegions(int actionIDSelected, float actionStartTime, float offsetSelected, bool offsetCorrectionAllowed, int depth)
    {
        bool patchAvailable = DataShortcuts.sim.timelineAdjustmentPatchUsed;
        if (patchAvailable && !offsetCorrectionAllowed)
        {
            patchAvailable = false;
            if (DataShortcuts.sim.timelineAdjustmentPatchLog)
                Debug.LogWarning($"AdjustTimelineRegions reverting to original implementation: offset correction not allowed");
        }
        
        if (patchAvailable && depth != 0)
        {
            patchAvailable = false;
            if (DataShortcuts.sim.timelineAdjustmentPatchLog)
                Debug.LogWarning($"AdjustTimelineRegions reverting to original implementation: depth {depth} not supported");
        }

        if (patchAvailable)
        {
            AdjustTimelineRegionsPatch(actionIDSelected, actionStartTime, offsetSelected);
            return;
        }
        
        if (!timelineRegionDragged)
            return;

        if (offsetSelected == 0f)
            return;

        // Each corrective recursion adds one level. Past 10 it logs and gives up without writing
        // start times.
        depth++;

        if (depth > 10)
        {
            Debug.LogWarning($"Failed to complete timeline region adjustment, bailing at depth {depth} | Action ID selected: {actionIDSelected} | Action start time: {actionStartTime} | Offset selected: {offsetSelected} | Offset correction allowed: {offsetCorrectionAllowed}");
            return;
        }

        // Reset to original variation

        timelineRegionsModified.Sort((x, y) => { return x.startTime.CompareTo(y.startTime); });
        // Rebuilds the working snapshot from the modified list in start order and clears every
        // changed flag and offset. Each call therefore starts from the last accepted layout, not
        // from a half-applied one.
        timelineRegions.Clear();
        timelineRegions.AddRange(timelineRegionsModified);

        for (int i = 0, s = timelineRegions.Count; i < s; i++)
        {
            var region = timelineRegions[i];
            region.changed = false;
            region.offset = 0;
            timelineRegions[i] = region;

            if (region.actionID == actionIDSelected)
            {
                timelineRegionSelected = region;
            }
        }

        for (int i = 0, s = timelineRegionsModified.Count; i < s; i++)
        {
            var region = timelineRegionsModified[i];
            region.changed = false;
            region.offset = 0;
            timelineRegionsModified[i] = region;
        }

        int indexBase = -1;
        int changeCount = 0;
        sb.Clear();

        // Positive offsets walk forward from the selected region. Every later unlocked region is
        // compared with the nearest earlier changed region sharing a track with it.
        if (offsetSelected > 0)
        {
            for (int i = 0, s = timelineRegions.Count; i < s; i++)
            {
                var regionB = timelineRegions[i];
                if (regionB.locked)
                    continue;

                // Handle selected action
                if (indexBase == -1)
                {
                    if (regionB.actionID == actionIDSelected)
                    {
                        indexBase = i;
                        regionB.startTime = actionStartTime;
                        regionB.changed = true;
                        regionB.offset = offsetSelected;
                        timelineRegionsModified[i] = regionB;
                        timelineRegionSelected = regionB;

                        changeCount += 1;

                        if (timelineRegionLogging)
                            sb.Append($"- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | First offset (positive): {offsetSelected:0.###} | Start time: {regionB.startTime:0.###}");
                    }
                }
                // Handle shifting
                else
                {
                    bool failDirection = false;
                    TimelineRegion regionAOriginal = new TimelineRegion();
                    TimelineRegion regionAModified = new TimelineRegion();
                    float regionAGap = 0f;
                    float regionAOffsetOriginal = 0f;
                    float regionAOffsetModified = regionAOffsetOriginal;

                    // Searches backward for the nearest changed region. A double-track region
                    // matches any changed region; a single-track one matches only a region on each
                    // of its tracks, so a primary region matches a primary or double-track region.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        var regionAMod = timelineRegionsModified[j];
                        
                        // Skip unmodified actions
                        if (!regionAMod.changed)
                            continue;

                        // Track finding a matching earlier action
                        if ((regionB.primary && regionB.secondary) || ((!regionB.secondary || regionAMod.secondary) && (!regionB.primary || regionAMod.primary)))
                        {
                            failDirection = true;
                            regionAOriginal = timelineRegions[j];
                            regionAModified = regionAMod;
                            // A negative gap means the moved earlier region now overlaps this one.
                            // Example: moved region ends at 4.2 and this one starts at 4.0: gap
                            // -0.2.
                            regionAGap = regionB.startTime - regionAModified.endTime;
                            regionAOffsetOriginal = regionAModified.startTime - regionAOriginal.startTime;
                            regionAOffsetModified = regionAOffsetOriginal - regionAGap;
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | Prev. action found at index {j}: {regionAOriginal.actionKey} ({regionAOriginal.actionID}) | Start/end original: {regionAOriginal.startTime:0.###}-{regionAOriginal.endTime:0.###} | Start/end modified: {regionAModified.startTime:0.###}-{regionAModified.endTime:0.###}");
                            break;
                        }
                    }

                    if (failDirection)
                    {
                        var regionBOriginal = timelineRegions[i];
                        
                        // On overlap or touching, the region snaps to start where the moved one
                        // ends. In the example it moves to 4.2 with offset 0.2. A positive gap
                        // leaves it where it is.
                        if (regionAGap <= 0f)
                        {
                            // Snap directly to the previous action
                            regionB.startTime = regionAModified.endTime;
                            regionB.changed = true;
                            regionB.offset = -regionAGap;
                            timelineRegionsModified[i] = regionB;
                            changeCount += 1;
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | Snap to prev. end time | Gap: {regionAGap:0.###} | Start/end original: {regionBOriginal.startTime:0.###}-{regionBOriginal.endTime:0.###} | Start/end modified: {regionB.startTime:0.###}-{regionB.endTime:0.###}");
                        }
                        else if (regionAModified.endTime < regionB.startTime || regionAOffsetModified <= 0f)
                        {
                            // No need for any offsets - reached a gap or negative shifting offset
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | No offset needed | Prev. offset: {regionAOffsetOriginal:0.###} | Prev. end time: {regionAModified.endTime:0.###} | Gap: {regionAGap:0.###} | Start/end: {regionBOriginal.startTime:0.###}-{regionBOriginal.endTime:0.###}");
                        }
                        else
                        {
                            // Shift by the modified offset of the previous action
                            regionB.startTime += regionAOffsetModified;
                            regionB.changed = true;
                            regionB.offset = regionAOffsetModified;
                            timelineRegionsModified[i] = regionB;
                            changeCount += 1;
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | Shift | Prev. offset: {regionAOffsetOriginal:0.###} | Prev. end time: {regionAModified.endTime:0.###} | Gap: {regionAGap:0.###} | Offset: {regionAOffsetModified:0.###} | Start/end original: {regionBOriginal.startTime:0.###}-{regionBOriginal.endTime:0.###} | Start/end modified: {regionB.startTime:0.###}-{regionB.endTime:0.###}");
                        }
                    }
                }
            }
        }
        else
        {
            // Negative offsets mirror the forward pass, walking backward and comparing each
            // earlier region with the nearest later changed region on a shared track.
            for (int i = timelineRegions.Count - 1; i >= 0; i--)
            {
                var regionB = timelineRegions[i];
                if (regionB.locked)
                    continue;

                // Handle selected action
                if (indexBase == -1)
                {
                    if (regionB.actionID == actionIDSelected)
                    {
                        indexBase = i;
                        regionB.startTime = actionStartTime;
                        regionB.changed = true;
                        regionB.offset = offsetSelected;
                        timelineRegionsModified[i] = regionB;
                        timelineRegionSelected = regionB;

                        changeCount += 1;

                        if (timelineRegionLogging)
                            sb.Append($"- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | First offset (negative): {offsetSelected:0.###} | Start time: {regionB.startTime:0.###}");
                    }
                }
                // Handle shifting
                else
                {
                    bool failDirection = false;

                    TimelineRegion regionAOriginal = new TimelineRegion();
                    TimelineRegion regionAModified = new TimelineRegion();
                    float regionAGap = 0f;
                    float regionAOffsetOriginal = 0f;
                    float regionAOffsetModified = regionAOffsetOriginal;

                    for (int j = i + 1, o = timelineRegions.Count; j < o; j++)
                    {
                        var regionAMod = timelineRegionsModified[j];

                        // Skip unmodified actions
                        if (!regionAMod.changed)
                            continue;

                        // Track finding a matching earlier action
                        if ((regionB.primary && regionB.secondary) || ((!regionB.secondary || regionAMod.secondary) && (!regionB.primary || regionAMod.primary)))
                        {
                            failDirection = true;
                            regionAOriginal = timelineRegions[j];
                            regionAModified = regionAMod;
                            // Here the gap is this region's end minus the moved region's start. A
                            // non-negative value means overlap or touching, and the region snaps
                            // to end exactly where the moved one begins.
                            regionAGap = regionB.endTime - regionAModified.startTime;
                            regionAOffsetOriginal = regionAModified.startTime - regionAOriginal.startTime;
                            regionAOffsetModified = regionAOffsetOriginal - regionAGap;
                            sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | Prev. action found at index {j}: {regionAOriginal.actionKey} ({regionAOriginal.actionID})");
                            break;
                        }
                    }

                    if (failDirection)
                    {
                        var regionBOriginal = timelineRegions[i];

                        if (regionAGap >= 0)
                        {
                            // Snap directly to the previous action
                            regionB.startTime = regionAModified.startTime - regionB.duration;
                            regionB.changed = true;
                            regionB.offset = -regionAGap;
                            timelineRegionsModified[i] = regionB;
                            changeCount += 1;
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | Snap to prev. start time | Gap: {regionAGap:0.###} | Start/end original: {regionBOriginal.startTime:0.###}-{regionBOriginal.endTime:0.###} | Start/end modified: {regionB.startTime:0.###}-{regionB.endTime:0.###}");
                        }
                        else if (regionAModified.startTime > regionB.endTime || regionAOffsetModified >= 0f)
                        {
                            // No need for any offsets - reached a gap or positive shifting offset
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | No offset needed | Prev. offset: {regionAOffsetOriginal:0.###} | Prev. start time: {regionAModified.endTime:0.###} | Gap: {regionAGap:0.###} | Start/end: {regionBOriginal.startTime:0.###}-{regionBOriginal.endTime:0.###}");
                        }
                        else
                        {
                            // Shift by the modified offset of the previous action
                            regionB.startTime += regionAOffsetModified;
                            regionB.changed = true;
                            regionB.offset = regionAOffsetModified;
                            timelineRegionsModified[i] = regionB;
                            changeCount += 1;
                            if (timelineRegionLogging)
                                sb.Append($"\n- D{depth}, I{i}, {regionB.actionKey} ({regionB.actionID}) | Shift | Prev. offset: {regionAOffsetOriginal:0.###} | Prev. start time: {regionAModified.startTime:0.###} | Gap: {regionAGap:0.###} | Offset: {regionAOffsetModified:0.###} | Start/end original: {regionBOriginal.startTime:0.###}-{regionBOriginal.endTime:0.###} | Start/end modified: {regionB.startTime:0.###}-{regionB.endTime:0.###}");
                        }
                    }
                }
            }
        }

        // Check for out of bounds changes

        var combat = Contexts.sharedInstance.combat;
        float turnCurrent = combat.currentTurn.i;
        float turnLength = combat.turnLength.i;
        float timelineStart = turnLength * turnCurrent;

        // Bounds check. For each track, it finds the first unlocked region and the latest end of
        // any locked region, starting from the turn start. If that first unlocked region starts
        // too early, the adjustment is re-run with it as the selected region moved forward by the
        // difference. Example: locked end 11.0 and first unlocked start 10.6 give a re-run with
        // +0.4.
        if (offsetCorrectionAllowed)
        {
            // Check primary action bound

            float earliestStartPrimary = timelineStart;

            TimelineRegion regionPrimary = new TimelineRegion();
            bool regionPrimaryChanged = false;

            float earliestStartSecondary = timelineStart;

            TimelineRegion regionSecondary = new TimelineRegion();
            bool regionSecondaryChanged = false;

            // The list is in start order, so the first unlocked region on each track is the
            // earliest one to check.
            for (int i = 0, s = timelineRegionsModified.Count; i < s; i++)
            {
                var region = timelineRegionsModified[i];
                if (region.secondary)
                {
                    if (region.locked)
                    {
                        if (earliestStartSecondary < region.endTime)
                            earliestStartSecondary = region.endTime;
                    }
                    else if (!regionSecondaryChanged)
                    {
                        regionSecondaryChanged = true;
                        regionSecondary = region;
                    }
                }

                if (region.primary)
                {
                    if (region.locked)
                    {
                        if (earliestStartPrimary < region.endTime)
                            earliestStartPrimary = region.endTime;
                    }
                    else if (!regionPrimaryChanged)
                    {
                        regionPrimaryChanged = true;
                        regionPrimary = region;
                    }
                }
            }

            if (regionPrimaryChanged)
            {
                float offsetEarliestPrimary = Mathf.Max(0f, earliestStartPrimary - regionPrimary.startTime);
                if (offsetEarliestPrimary > 0f)
                {
                    if (timelineRegionLogging)
                    {
                        sb.Append($"\n- D{depth}, Earliest primary start time precedes min. start time, correcting: {regionPrimary.startTime:0.###} -> {earliestStartPrimary:0.###} (+{offsetEarliestPrimary:0.###})");
                        Debug.Log($"{changeCount} changes (1st pass): {sb.ToString()}");
                    }

                    // With timelineRegionSecondaryIteration false, the method still returns here
                    // and no start times are written for this drag step.
                    if (timelineRegionSecondaryIteration)
                        AdjustTimelineRegions(regionPrimary.actionID, earliestStartPrimary, offsetEarliestPrimary, true, depth);
                    return;
                }
            }

            if (regionSecondaryChanged)
            {
                float offsetEarliestSecondary = Mathf.Max(0f, earliestStartSecondary - regionSecondary.startTime);
                if (offsetEarliestSecondary > 0f)
                {
                    if (timelineRegionLogging)
                    {
                        sb.Append($"\n- D{depth}, Earliest secondary start time precedes min. start time, correcting: {regionSecondary.startTime:0.###} -> {earliestStartSecondary:0.###} (+{offsetEarliestSecondary:0.###})");
                        Debug.Log($"{changeCount} changes (1st pass): {sb.ToString()}");
                    }
                        
                    if (timelineRegionSecondaryIteration)
                        AdjustTimelineRegions(regionSecondary.actionID, earliestStartSecondary, offsetEarliestSecondary, true, depth);
                    return;
                }
            }

            // Check max time

            var maxTimeStartPlacement = timelineStart + DataShortcuts.sim.maxActionTimePlacement;
            // The last region in start order must not start after turn start plus
            // maxActionTimePlacement. If it does, the adjustment re-runs with that region pulled
            // back by the overshoot, a negative offset.
            var regionLast = timelineRegionsModified[timelineRegionsModified.Count - 1];
            var offsetLatestTimeline = Mathf.Min(0f, maxTimeStartPlacement - regionLast.startTime);
            if (offsetLatestTimeline < 0f)
            {
                if (timelineRegionLogging)
                {
                    sb.Append($"\n- D{depth}, Latest start time overshoots the limit, correcting: {regionLast.startTime:0.###} -> {maxTimeStartPlacement:0.###} ({offsetLatestTimeline:0.###})");
                    Debug.Log($"{changeCount} changes (1st pass): {sb.ToString()}");
                }
                    
                if (timelineRegionSecondaryIteration)
                    AdjustTimelineRegions(regionLast.actionID, maxTimeStartPlacement, offsetLatestTimeline, true, depth);
                return;
            }
        }

        if (timelineRegionLogging)
            Debug.Log($"{changeCount} changes (final): {sb.ToString()}");

        // Reposition actions in timeline

        for (int i = 0, s = timelineRegionsModified.Count; i < s; i++)
        {
            // Writes every region with a known bar back to its bar x position and its action
            // entity's start time, whether or not it changed.
            var region = timelineRegionsModified[i];

            if (helpersActionsPlanned.TryGetValue(region.actionID, out var helper))
            {
                var action = IDUtility.GetActionEntity(region.actionID);
                if (action != null && !action.isDisposed)
                {
                    float startTimeDisplayed = region.startTime - timelineStart;
                    float horizontalStart = timelineOffsetLeft + startTimeDisplayed * timelineSecondSize;
                    UtilityTransform.SetPositionLocalX(helper.transform, horizontalStart);
                    action.ReplaceStartTime(region.startTime);
                }
            }
        }
    }

    /// <summary>
    /// Cancels a pending two-click removal and hides all removal overlays.
    /// </summary>
    private void OnActionRemoveCancel()
    {
        idOfActionToRemoveLast = IDUtility.invalidID;
        foreach (var kvp in helpersActionsPlanned)
        {
            if (kvp.Value != null)
            {
                kvp.Value.spriteRemovalOverlay.gameObject.SetActive(false);
            }
            
        }
    }

    /// <summary>
    /// Right-click handler. In time placement it cancels placement. In unit selection the first
    /// right-click marks the action, and on primary-track actions also marks later primary actions.
    /// A second right-click on the same action disposes it. Locked actions, actions of
    /// uncontrollable units, and started or earlier-turn actions are refused, except primary-track
    /// ones that have a movement path or direction.
    /// </summary>
    private void OnActionRemoval(int actionIDRemoved)
    {
        if (!CombatUIUtility.IsCombatUISafe())
            return;

        CombatUIModes mode = Contexts.sharedInstance.input.combatUIMode.e;
        if (mode == CombatUIModes.Time_Placement)
        {
            CombatUIUtility.CancelTimePlacement();
            return;
        }
        else if (mode != CombatUIModes.Unit_Selection)
        {
            return;
        }

        foreach (var kvp in helpersActionsPlanned)
        {
            if (kvp.Value != null)
            {
                kvp.Value.spriteRemovalOverlay.gameObject.SetActive(false);
            }
        }

        if (!helpersActionsPlanned.ContainsKey(actionIDRemoved))
        {
            Debug.Log($"Can't delete an action with ID {actionIDRemoved} due to its helper object not being found");
            return;
        }
            
        CIHelperTimelineAction helper = helpersActionsPlanned[actionIDRemoved];
        ActionEntity action = IDUtility.GetActionEntity(actionIDRemoved);
        if (action == null || action.isDestroyed || action.isDisposed)
        {
            Debug.Log($"Can't delete an action with ID {actionIDRemoved} since it was already disposed/destroyed");
            return;
        }

        if (action.isLocked)
        {
            Debug.Log($"Can't delete an action with ID {actionIDRemoved} since it is locked");
            AudioUtility.CreateAudioEvent("ui_unit_action_objective_invalid_2d");
            return;
        }

        var combat = Contexts.sharedInstance.combat;
        float turnLength = combat.turnLength.i;
        float turnCurrent = combat.currentTurn.i;
        float timelineStart = turnLength * turnCurrent;
        float actionStartTime = action.startTime.f;
        // The 0.001 s tolerance keeps an action starting exactly at the turn boundary from
        // counting as earlier.
        if (action.isStarted || actionStartTime + 0.001f < timelineStart)
        {
            if (action.isOnSecondaryTrack)
                return;

            if (action.isOnPrimaryTrack && !action.hasMovementPath && !action.hasTargetedDirection)
                return;
        }
            
        CombatEntity unit = IDUtility.GetCombatEntity(action.actionOwner.combatID);
        if (!CombatUIUtility.IsUnitPlayerControllable(unit))
        {
            Debug.Log($"Can't delete an action with ID {actionIDRemoved} since it doesn't belong to controllable unit");
            AudioUtility.CreateAudioEvent("ui_cancel");
            return;
        }

        // Disposal happens only on a repeated ID, so a right-click on another action moves the
        // pending removal to that action instead.
        if (idOfActionToRemoveLast == actionIDRemoved)
        {
            action.isDisposed = true;
            idOfActionToRemoveLast = IDUtility.invalidID;
        }
        else
        {
            idOfActionToRemoveLast = actionIDRemoved;
            helper.spriteRemovalOverlay.gameObject.SetActive(true);

            int actionUnitID = unit.id.id;
            HashSet<ActionEntity> actionsRelevant = ContextsExtensions.GetEntitiesWithActionOwner(Contexts.sharedInstance.action, actionUnitID);

            float actionStartTimeOriginal = action.startTime.f;
            // Marks every other primary-track action starting at or after the removed one, using
            // its bar's removal overlay when the bar exists.
            if (action.isOnPrimaryTrack)
            {
                foreach (ActionEntity actionRelevant in actionsRelevant)
                {
                    if (!actionRelevant.hasStartTime || !actionRelevant.hasDuration)
                        continue;

                    int actionRelevantID = actionRelevant.id.id;
                    if (actionRelevantID == actionIDRemoved)
                        continue;

                    float actionRelevantStartTime = actionRelevant.startTime.f;
                    if (actionRelevantStartTime < actionStartTimeOriginal)
                        continue;

                    bool highlight = (actionRelevant.isOnPrimaryTrack);
                    if (!highlight)
                        continue;

                    CIHelperTimelineAction actionRelevantHelper = helpersActionsPlanned.ContainsKey(actionRelevantID) ? helpersActionsPlanned[actionRelevantID] : null;
                    if (actionRelevantHelper == null)
                        continue;
                    
                    actionRelevantHelper.spriteRemovalOverlay.gameObject.SetActive(true);
                }
            }

            AudioUtility.CreateAudioEvent("ui_unit_deselect");
        }
    }

    /// <summary>
    /// Tween callback for the icon fade. It stores the value so the next tween can start from it.
    /// </summary>
    private void AnimateTimelineFade(float value)
    {
        spriteTimelineFade.fillAmount = value;
        timelineFadeLast = value;
    }

    /// <summary>
    /// While painting (lock on), the overlap warning is left as OnPaintedActionChange set it. Once
    /// unlocked, the warning stays visible while the timeout is positive, counting it down in
    /// unscaled seconds, and is hidden when the timeout is no longer positive.
    /// </summary>
    private void UpdateWarningTimeouts()
    {
        if (!warningTimeoutLock)
        {
            if (warningTimeoutOverlap > 0f)
            {
                warningTimeoutOverlap -= TimeCustom.unscaledDeltaTime;
                hideableWarningOverlap.SetVisible();
            }
            else hideableWarningOverlap.SetVisible(false);
        }
    }

    /// <summary>
    /// Redraws strike markers for strikes targeting the selected unit. Positions are measured from
    /// the current simulation time, not the turn start, so a strike 1.5 s ahead lasting 2 s at 128
    /// px/s starts at x 192, is 256 wide, and has its glow and icon centred at 320. Strikes already
    /// under way keep their full width but start at x 0.
    /// </summary>
    public void RedrawStrikes()
    {
        spriteCollectionStrikes.Clear();

        List<CombatStrikeHelper.StrikeJob> strikesPlanned = CombatStrikeHelper.ins.GetPlannedStrikes();
        if (strikesPlanned == null)
            return;

        float timeCurrent = Contexts.sharedInstance.combat.simulationTime.f;

        if (unitPersistentIDSelectedLast == IDUtility.invalidID)
            return;

        var persistent = IDUtility.GetPersistentEntity(unitPersistentIDSelectedLast);
        var unit = IDUtility.GetLinkedCombatEntity(persistent);
        if (persistent == null || unit == null)
            return;

        int unitID = unit.id.id;
        int iconCounter = 0;

        // Only strikes aimed at the selected unit are drawn, each as three sprites (fill, glow,
        // icon), so IDs advance in steps of 3. The drawing goes into the strikes sprite collection,
        // which this method clears.
        foreach (CombatStrikeHelper.StrikeJob strike in strikesPlanned)
        {
            // Strikes without a target ID are skipped even if the selected unit's ID happens to
            // match.
            if (strike.unitCombatIDTarget != IDUtility.invalidID && strike.unitCombatIDTarget == unitID)
            {
                float startTime = strike.startTime - timeCurrent;
                float width = strike.duration * (float)timelineSecondSize;
                float offsetLeft = Mathf.Max(0f, startTime * timelineSecondSize);
                float offsetHorizontal = offsetLeft + width * 0.5f;

                spriteCollectionStrikes.AddSprite(iconCounter, strikeSpriteFill, new Vector2(offsetLeft, 112f), width, 96f, strikeColorFill,
                    new Vector2(0f, 1f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Vertically, 1f, UIBasicSprite.FillDirection.Horizontal, false);

                spriteCollectionStrikes.AddSprite(iconCounter + 1, strikeSpriteGlow, new Vector2(offsetHorizontal, 112f), 128f, width, strikeColorGlow,
                    new Vector2(0.5f, 0.5f), 90f, UIBasicSprite.Type.Filled, UIBasicSprite.Flip.Nothing, 0.5f, UIBasicSprite.FillDirection.Radial360, false);

                spriteCollectionStrikes.AddSprite(iconCounter + 2, strikeSpriteIcon, new Vector2(offsetHorizontal, 112f), 16f, 16f, strikeColorIcon,
                    new Vector2(0.5f, 0.5f), 90f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing);

                iconCounter += 3;
            }
        }
    }

    /// <summary>
    /// Predicts heat for the selected unit across the shown turn plus 100 extra pixels. It collects
    /// heat-generating actions (and the painted action when given), converts their heat into
    /// per-step changes, then steps forward from current heat minus dissipation. Each step stores a
    /// HeatData sample, draws one coloured column, and adds a warning icon at the middle of each
    /// overheat run.
    /// </summary>
    public void RedrawHeat(DataContainerAction actionPainted = null, float actionPaintedStartTime = 0f, float actionPaintedDuration = 0f)
    {
        spriteCollectionHeat.Clear();
        heatData.Clear();

        if (unitPersistentIDSelectedLast == IDUtility.invalidID)
            return;

        var persistent = IDUtility.GetPersistentEntity(unitPersistentIDSelectedLast);
        var unit = IDUtility.GetLinkedCombatEntity(persistent);
        if (persistent == null || unit == null || !unit.hasHeat)
            return;

        float turnDuration = Contexts.sharedInstance.combat.turnLength.i;
        // As in RedrawTime, one turn is subtracted while simulating, because the turn counter has
        // already advanced.
        float timelineCurrent = Contexts.sharedInstance.combat.currentTurn.i - (Contexts.sharedInstance.combat.Simulating ? 1 : 0);
        float timelineStart = timelineCurrent * turnDuration;
        
        subStepLength = Mathf.Max(4, subStepLength);
        var heatMultiplierDifficulty = DifficultyUtility.GetMultiplier("combat_rate_heat");
        // Dissipation per second comes from the unit stat times a global multiplier, and is scaled
        // further while the unit stands in a water or lava field.
        float heatDissipation = DataHelperStats.GetCachedStatForUnit("heat_dissipation", persistent);
        heatDissipation *= CombatUtilities.GetHeatDissipationMultiplier();
        if (unit.hasUnitScenarioTags)
        {
            if (ScenarioUtility.IsUnitTagged(unit, "in_field_water"))
            {
                heatDissipation *= DataShortcuts.sim.fieldDissipationMultiplierWater;
            }

            if (ScenarioUtility.IsUnitTagged(unit, "in_field_lava"))
            {
                heatDissipation *= DataShortcuts.sim.fieldDissipationMultiplierLava;
            }
        }

        // Example with timelineSize 640, subStepLength 8 and a 5 s turn: 740/8 = 92.5 rounds to 92
        // steps, the turn ends at step 80, and one step lasts 5/80 = 0.0625 s. The last 12 steps
        // therefore run past the end of the turn.
        int timelineConstructionLength = timelineSize + 100;
        int stepLength = subStepLength;
        int stepCount = Mathf.RoundToInt(timelineConstructionLength / (float)stepLength);
        int stepOfCurrentTurnEnd = Mathf.RoundToInt(timelineSize / (float)stepLength);
        int stepIndexOffset = stepCount - 1;

        float stepLengthInSeconds = Mathf.Max(0.001f, turnDuration / (float)stepOfCurrentTurnEnd);
        
        float heatCurrent = unit.heat.f;
        float heatWithPassedActions = heatCurrent;
        // The threshold falls back to 100 and the buffer is at least 1. Predicted heat is capped
        // at threshold plus buffer, e.g. 100 + 50 = 150.
        float heatThreshold = DataHelperStats.GetCachedStatForUnit("overheat_limit", persistent);
        if (heatThreshold <= 0f) heatThreshold = 100f;
        float heatOverflow = Mathf.Max(1, DataHelperStats.GetCachedStatForUnit("overheat_buffer", persistent));
        if (heatOverflow < 1f) heatOverflow = 1f;
        float heatMaxCapacity = heatThreshold + heatOverflow;
        // Heat removed per step, e.g. 20 per second times 0.0625 s = 1.25.
        float heatDissipationStep = heatDissipation * stepLengthInSeconds;

        var actionsAll = ContextsExtensions.GetEntitiesWithActionOwner(Contexts.sharedInstance.action, unit.id.id);

        heatGeneratingActions.Clear();
        foreach (ActionEntity action in actionsAll)
        {
            // Directional actions and actions lacking timing or already removed are ignored.
            // Movement counts only for dashes and melee attacks. Actions that ended before this
            // turn's start are ignored too.
            if (action.hasTargetedDirection || !action.hasStartTime || !action.hasDuration || action.isDisposed || action.isDestroyed)
                continue;

            if (action.hasMovementPath && !action.hasMovementDash && !action.hasMovementMeleeAttacker)
                continue;

            if ((action.startTime.f + action.duration.f) <= timelineStart)
                continue;

            float heatVariation = 0f;

            if (action.hasActiveEquipmentPart)
            {
                var equipment = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
                if (equipment != null)
                    heatVariation = DataHelperStats.GetCachedStatForPart("act_heat", equipment);
            }

            float startTime = action.startTime.f;
            // A minimum duration of 0.1 s keeps the per-step split below finite for zero-length
            // actions.
            float duration = Mathf.Max(0.1f, action.duration.f);

            var actionData = action.dataLinkAction.data;

            // Add passive heat generation in %/second, if applicable
            float heatVariationCalculated = (heatVariation * stepLengthInSeconds) / duration;
            if (actionData.dataCore.heatType == HeatType.DataConstant)
            {
                heatVariationCalculated += (actionData.dataCore.heatChange * stepLengthInSeconds) / duration;
            }
            else if (actionData.dataCore.heatType == HeatType.DataConstantRate)
            {
                heatVariationCalculated += (actionData.dataCore.heatChange * stepLengthInSeconds);
            }

            heatVariationCalculated *= heatMultiplierDifficulty;

            bool overheatBlock = actionData.key == "ability_core_vent";

            // The bar is kept so the vent-invalid overlay can be set on it after simulation.
            bool helperFound = helpersActionsPlanned.TryGetValue(action.id.id, out var helper);

            heatGeneratingActions.Add(new HeatGeneratingAction()
            {
                blueprint = action.dataLinkAction.data,
                startTime = startTime,
                endTime = startTime + duration,
                duration = duration,
                heatChangeEquipmentTotal = heatVariation,
                heatChangePerStep = heatVariationCalculated,
                overheatBlock = overheatBlock,
                overheatInvalidation = false,
                helper = helperFound ? helper : null
            });
        }

        // The painted action is included only with a positive duration. Its heat figures are read
        // from the input context's selected action and the part in the selected unit's matching
        // socket, while its timing comes from the arguments.
        if (actionPainted != null && actionPaintedDuration > 0f)
        {
            float heatVariation = 0f;

            var actionDataSelected = DataMultiLinker<DataContainerAction>.GetEntry(Contexts.sharedInstance.input.selectedAction.lookupKey);
            if (actionDataSelected.dataEquipment != null && actionDataSelected.dataEquipment.partUsed)
            {
                var equipment = EquipmentUtility.GetPartInUnit(IDUtility.GetLinkedPersistentEntity(IDUtility.GetCombatEntity(Contexts.sharedInstance.combat.hasUnitSelected ? Contexts.sharedInstance.combat.unitSelected.id : IDUtility.invalidID)), actionDataSelected.dataEquipment.partSocket);
                if (equipment != null)
                {
                    heatVariation = DataHelperStats.GetCachedStatForPart("act_heat", equipment);
                }
            }

            float heatVariationCalculated = (heatVariation * stepLengthInSeconds) / actionPaintedDuration;
            if (actionDataSelected.dataCore.heatType == HeatType.DataConstant)
            {
                heatVariationCalculated += (actionDataSelected.dataCore.heatChange * stepLengthInSeconds) / actionPaintedDuration;
            }
            else if (actionDataSelected.dataCore.heatType == HeatType.DataConstantRate)
            {
                heatVariationCalculated += (actionDataSelected.dataCore.heatChange * stepLengthInSeconds);
            }

            heatVariationCalculated *= heatMultiplierDifficulty;

            bool overheatBlock = actionDataSelected.key == "ability_core_vent";

            heatGeneratingActions.Add(new HeatGeneratingAction()
            {
                blueprint = actionPainted,
                startTime = actionPaintedStartTime,
                endTime = actionPaintedStartTime + actionPaintedDuration,
                duration = actionPaintedDuration,
                heatChangeEquipmentTotal = heatVariation,
                heatChangePerStep = heatVariationCalculated,
                overheatBlock = overheatBlock,
                overheatInvalidation = false,
                helper = helperActionPainted
            });
        }
        
        // Sort actions by start time in A-Z
        heatGeneratingActions.Sort((x, y) => { return x.startTime.CompareTo(y.startTime); });

        int actionsSortedCount = heatGeneratingActions.Count;
        int actionsSortedIndex = 0;

        float heatOverflowMultiplier = 1f / Mathf.Max(1f, heatOverflow);

        float overheatVariation = 0f;
        bool overheatWarningUsing = false;

        // Fill heat with initial values
        heatData.Add(new HeatData()
        {
            startTime = 0f,
            heatAccumulated = heatWithPassedActions,
            heatAccumulatedNormalized = heatWithPassedActions / heatThreshold,
            heatChange = 0f,
            overheatTimeAccumulated = -1f
        });

        if (heatLog)
            Debug.Log($"Updating heat | Current: {heatCurrent} | Max: {heatMaxCapacity} | Threshold: {heatThreshold} | Actions sorted: {heatGeneratingActions.Count}");

        heatSpriteID = 0;

        // New loop, no sub-loop
        if (heatPredictionNew)
        {
            // Each step starts with one step of dissipation and adds the per-step change of every
            // action that started strictly before the step start and ends after it. The same
            // change is applied whether the step lies inside or past the turn.
            for (int stepIndex = 0; stepIndex < stepCount; stepIndex++)
            {
                float stepStart = timelineStart + stepIndex * stepLengthInSeconds;
                float stepHeatChange = -heatDissipationStep;
                bool stepAllowsOverheatAndOverflow = true;
                
                for (int j = actionsSortedIndex; j < actionsSortedCount; j++)
                {
                    HeatGeneratingAction act = heatGeneratingActions[j];
                    bool actionStarted = act.startTime < stepStart;
                    bool actionEnded = act.endTime <= stepStart;

                    if (!actionStarted || actionEnded)
                        continue;

                    stepHeatChange += act.heatChangePerStep;

                    // A vent active during an existing overheat is marked invalid. Otherwise it
                    // suppresses the overheat flag for this step, though heat itself is still
                    // accumulated.
                    if (act.overheatBlock)
                    {
                        bool overheatActive = heatData.Count > 0 ? heatData[heatData.Count - 1].overheatTimeAccumulated >= 0f : false;
                        if (overheatActive)
                        {
                            act.overheatInvalidation = true;
                            heatGeneratingActions[j] = act;
                        }
                        else
                        {
                            stepAllowsOverheatAndOverflow = false;
                        }
                    }
                }

                heatWithPassedActions = Mathf.Max(0f, heatWithPassedActions + stepHeatChange);
                heatWithPassedActions = Mathf.Clamp(heatWithPassedActions, 0f, heatMaxCapacity);
                float heatAlpha = Mathf.Clamp01(heatWithPassedActions / heatThreshold);

                // Overheat needs heat at or above the threshold and no vent suppressing it. The
                // accumulated overheat time then starts at 0 and grows by one step length per
                // consecutive overheated step.
                bool stepOverheatTriggered = stepAllowsOverheatAndOverflow && (heatWithPassedActions >= heatThreshold);

                float overheatTime = -1f;
                if (stepOverheatTriggered)
                {
                    float overheatTimeOld = heatData.Count > 0 ? heatData[heatData.Count - 1].overheatTimeAccumulated : -1f;
                    overheatTime = overheatTimeOld >= 0 ? overheatTimeOld + stepLengthInSeconds : 0f;
                }

                heatData.Add(new HeatData()
                {
                    startTime = stepStart,
                    heatAccumulated = heatWithPassedActions,
                    heatAccumulatedNormalized = heatAlpha,
                    heatChange = stepHeatChange,
                    overheatTimeAccumulated = overheatTime
                });

                string spritePath = heatSpriteNameNormal;
                if (stepOverheatTriggered)
                {
                    // Picks a danger sprite by each full 10 points above the threshold. Example:
                    // heat 125 over threshold 100 gives index 2.
                    int spriteIndex = Mathf.FloorToInt((heatWithPassedActions - heatThreshold) / 10f);
                    if (spriteIndex.IsValidIndex(heatSpriteNamesDanger))
                    {
                        spritePath = heatSpriteNamesDanger[spriteIndex];
                    }
                    else
                    {
                        spritePath = heatSpriteNamesDanger[heatSpriteNamesDanger.Count - 1];
                    }
                }

                Color spriteColor = gradientHeat.Evaluate(heatAlpha);
                // The gradient colour follows heat over threshold (0 to 1), and its alpha is
                // scaled by the danger or normal factor.
                spriteColor.a *= (stepOverheatTriggered ? heatAlphaDanger : heatAlphaNormal);

                bool stepFinal = stepIndex == stepIndexOffset;
                // Columns sit side by side at stepLength pixels each, independent of
                // timelineSecondSize.
                int offsetLeft = stepLength * stepIndex;

                spriteCollectionHeat.AddSprite(heatSpriteID, spritePath, new Vector2(offsetLeft, 0f), stepLength, 128f, spriteColor,
                    Vector2.zero, 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false);
                heatSpriteID++;

                // Within a region of overheating - store position
                if (stepOverheatTriggered && !overheatWarningUsing)
                {
                    // Remembers where the current overheat run began, so its warning icon can be
                    // centred once the run ends.
                    overheatWarningUsing = true;
                    overheatVariation = offsetLeft;
                }

                // Remove overheating, if necessary, and show warning in the middle
                if ((!stepOverheatTriggered && overheatWarningUsing) || (stepOverheatTriggered && stepFinal))
                {
                    // A run ends at the first non-overheated step or at the final step. Example: a
                    // run starting at x 200 and ending at x 280 puts the icon at 240.
                    overheatWarningUsing = false;
                    int iconPos = Mathf.RoundToInt((overheatVariation + offsetLeft) * 0.5f);
                    spriteCollectionHeat.AddSprite(heatSpriteID, "icon_warning_small", new Vector2(iconPos, 16f), 24f, 24f, Color.white.WithAlpha(1f),
                        new Vector2(0.5f, 0.5f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing);
                    heatSpriteID++;
                }
            }

            // Mark invalid heat generating actions
            foreach (HeatGeneratingAction action in heatGeneratingActions)
            {
                if (action.helper != null)
                {
                    action.helper.spriteInvalidOverlay.gameObject.SetActive(action.overheatInvalidation);
                }
            }
        }
        // Original loop with sub-loop
        else
        {
            // Loop over every step relative to current time
            for (int i = -1, s = heatGeneratingActions.Count; i < s; i++)
            {
                // Older per-action loop. Pass i draws from action i's start, clamped to the turn
                // start, in sub-steps up to timelineSize + 32, and applies action i's heat only
                // until its end. Pass -1 has no action, so it draws dissipation alone from time 0.
                // Each pass continues from the heat reached by the previous one.
                bool actionAvailable = i >= 0 && i < s;
                HeatGeneratingAction actionA = (actionAvailable ? heatGeneratingActions[i] : new HeatGeneratingAction());
                int iPlusOne = i + 1;
                bool actionBAvailable = iPlusOne < s;
                HeatGeneratingAction actionB = (actionBAvailable ? heatGeneratingActions[iPlusOne] : new HeatGeneratingAction());
                
                float actionLeftOldTurn = 0f;
                float actionDurationNew = 0f;
                float actionRightNewTurn = 0f;
                PhantomBrigade.Data.DataBlockActionCore actionDataCore = null;
                float actionHeatVariation = 0f;

                if (actionAvailable)
                {
                    actionLeftOldTurn = actionA.startTime - timelineStart;
                    actionDurationNew = actionA.duration;
                    actionRightNewTurn = actionLeftOldTurn + actionDurationNew;
                    actionDataCore = actionA.blueprint.dataCore;
                    actionHeatVariation = actionA.heatChangeEquipmentTotal;
                    
                    if (actionLeftOldTurn < 0f)
                        actionLeftOldTurn = 0f;
                }

                float heatOffsetLeft = timelineSecondSize * actionLeftOldTurn;
                float heatOffsetMax = timelineSize + 32;
                float heatOffsetMaxSecondA = heatOffsetMax;

                if (actionBAvailable)
                {
                    // If 2nd action starts past current turn end, use current turn end as heat display end instead
                    float actionRightSecond = timelineSecondSize * (actionB.startTime - timelineStart);
                    if (actionRightSecond < timelineSize)
                        heatOffsetMaxSecondA = actionRightSecond;
                }
                float heatOffset = heatOffsetLeft;

                // Loop through all spans that can be shown within the current turn
                int subStepLoops = 0;
                bool stepFinished = false;
                
                while (!stepFinished)
                {
                    float stepOffsetLeftRaw = heatOffset;
                    // Dissipation is applied only while the sub-step's right edge stays at or
                    // before the next action's start. The step is cut at the drawing limit, and
                    // that cut ends the pass.
                    float stepOffsetRightRaw = heatOffset + subStepLength;

                    // Dissipation only applies while the step is within preferred bounds
                    bool allowOverheateAndOverflow = stepOffsetRightRaw <= heatOffsetMaxSecondA;

                    // Limit step length to existing limits
                    if (stepOffsetRightRaw > heatOffsetMax)
                    {
                        stepOffsetRightRaw = heatOffsetMax;
                        stepFinished = true;
                    }

                    float stepWidth = stepOffsetRightRaw - stepOffsetLeftRaw;

                    heatOffset += subStepLength;

                    float stepTimeStart = stepOffsetLeftRaw / timelineSecondSize;
                    // Despite its name this is the duration of one sub-step in seconds, so
                    // stepTime is the sub-step's end relative to the turn.
                    float stepTimeEnd = subStepLength / (float)timelineSecondSize;
                    float stepTime = stepTimeStart + stepTimeEnd;

                    // Restore heat first
                    float stepHeatChange = 0f;
                    if (allowOverheateAndOverflow)
                        stepHeatChange = -heatDissipation * stepTimeEnd;

                    // Apply heat if a heat generating action is active during the vertical bar
                    if (stepTime <= actionRightNewTurn)
                    {
                        // Same split as in the collection loop, computed here from the blueprint's
                        // core data and the equipment total of action A.
                        float stepVariationCalculated = (actionHeatVariation * stepTimeEnd) / actionA.duration;
                        if (actionDataCore.heatType == HeatType.DataConstant)
                        {
                            stepVariationCalculated += (actionDataCore.heatChange * stepTimeEnd) / actionA.duration;
                        }
                        else if (actionDataCore.heatType == HeatType.DataConstantRate)
                        {
                            stepVariationCalculated += (actionDataCore.heatChange * stepTimeEnd);
                        }

                        stepVariationCalculated *= heatMultiplierDifficulty;

                        stepHeatChange += stepVariationCalculated;
                    }
                    
                    heatWithPassedActions = Mathf.Max(0f, heatWithPassedActions + stepHeatChange);
                    heatWithPassedActions = Mathf.Clamp(heatWithPassedActions, 0f, heatMaxCapacity);
                    float heatNormalized = heatWithPassedActions / heatThreshold;
                    float heatAlpha = Mathf.Clamp01(heatNormalized);
                    
                    // This loop flags overheat strictly above the threshold and ignores venting.
                    bool overheatActive = heatWithPassedActions > heatThreshold;
                    float overheatAlpha = (heatWithPassedActions > heatThreshold) ? 1f : 0f;

                    float overheatTime = -1f;
                    if (overheatActive)
                    {
                        float overheatTimeOld = (heatData.Count > 0 ? heatData[heatData.Count - 1].overheatTimeAccumulated : -1f);
                        overheatTime = overheatTimeOld >= 0 ? overheatTimeOld + stepTimeEnd : 0f;
                    }

                    heatData.Add(new HeatData()
                    {
                        startTime = stepTimeStart,
                        heatAccumulated = heatWithPassedActions,
                        heatAccumulatedNormalized = heatAlpha,
                        heatChange = stepHeatChange,
                        overheatTimeAccumulated = overheatTime
                    });

                    string spritePath = heatSpriteNameNormal;
                    if (overheatActive)
                    {
                        // overheatAlpha is 1 whenever this runs, so the index rounds from 0.1 to 0
                        // and the first danger sprite is used.
                        int spriteIndex = Mathf.RoundToInt(overheatAlpha * 0.1f);
                        if (spriteIndex.IsValidIndex(heatSpriteNamesDanger))
                        {
                            spritePath = heatSpriteNamesDanger[spriteIndex];
                        }
                        else
                        {
                            spritePath = heatSpriteNamesDanger[heatSpriteNamesDanger.Count - 1];
                        }
                    }

                    Color spriteColor = gradientHeat.Evaluate(heatAlpha);
                    spriteColor.a *= (overheatActive ? heatAlphaDanger : heatAlphaNormal);

                    if (heatLog)
                        Debug.Log($"{i} | Substep: {subStepLoops} | Heat change: {stepHeatChange} | Heat accumulated/normalized: {heatWithPassedActions:F2} / {heatNormalized:F2} | Width: {stepWidth:F2} | Start/end: {stepOffsetLeftRaw:F2} / {stepOffsetRightRaw:F2} | Alpha: {spriteColor.a}");

                    spriteCollectionHeat.AddSprite(heatSpriteID, spritePath, new Vector2(stepOffsetLeftRaw, 0f), stepWidth, 128f, spriteColor, 
                        Vector2.zero, 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false);
                    heatSpriteID++;
                    subStepLoops++;

                    // A pass ends early once heat reaches zero, because further steps could only
                    // stay at zero.
                    if (heatWithPassedActions <= 0f)
                    {
                        heatWithPassedActions = 0f;
                        stepFinished = true;
                    }

                    // Within a region of overheating - store position
                    if (overheatActive && !overheatWarningUsing)
                    {
                        overheatWarningUsing = true;
                        overheatVariation = stepOffsetLeftRaw;
                    }

                    // Remove overheating, if necessary, and show warning in the middle
                    if ((!overheatActive && overheatWarningUsing) || (overheatActive && stepFinished))
                    {
                        overheatWarningUsing = false;
                        float iconOffsetLeftRaw = Mathf.Lerp(overheatVariation, stepOffsetLeftRaw, 0.5f);
                        spriteCollectionHeat.AddSprite(heatSpriteID, "icon_warning_small", new Vector2(iconOffsetLeftRaw, 16f), 24f, 24f, Color.white.WithAlpha(1f),
                            new Vector2(0.5f, 0.5f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing);
                        heatSpriteID++;
                    }

                    // Caps a pass at just over 100 sub-steps and logs a warning when the cap is
                    // reached.
                    if (subStepLoops > 100)
                    {
                        Debug.LogWarning("Breaking out of while loop in heat visualization, something is broken and it seems to be running indefinitely");
                        break;
                    }
                }
            }
        }
    }

    public void RefreshLocalization()
    {
        RefreshReplayLabel();
    }

    /// <summary>
    /// Re-runs region adjustment around an action whose start was set elsewhere. With a zero
    /// offset, the selected region moves only if it lies outside its computed limits. If it moves,
    /// neighbours on both sides are pushed, and the changed bars and entities are updated.
    /// </summary>
    public void ForceUpdateTimelineRegions(int actionIDSelected, float actionStartTime)
    {
        int indexSelected = ClearRegionChanges(actionIDSelected);
        if (indexSelected == -1)
        {
            Debug.LogWarningFormat("AdjustTimelineRegions cannot find matching region for action | Action: A-{0} | Start time: {1:F3}s",
                actionIDSelected,
                actionStartTime);
            return;
        }
        
        AdjustEarlierRegions(actionStartTime, 0f, indexSelected);
        AdjustLaterRegions(actionStartTime, 0f, indexSelected);
        if (DataShortcuts.sim.timelineAdjustmentPatchLog)
            DumpModifiedRegions();
        RepositionActionButtons();
    }

    /// <summary>
    /// Alternative drag adjustment: clears previous changes, then pushes only earlier regions for a
    /// negative offset or only later regions for a positive one, and writes changed regions back.
    /// </summary>
    public void AdjustTimelineRegionsPatch(int actionIDSelected, float actionStartTime, float offsetSelected)
    {
        if (!timelineRegionDragged)
            return;

        if (offsetSelected == 0f)
            return;

        int indexSelected = ClearRegionChanges(actionIDSelected);
        if (indexSelected == -1)
        {
            Debug.LogWarningFormat("AdjustTimelineRegions cannot find matching region for action | Action: A-{0} | Start time: {1:F3}s | Offset: {2:F3}s",
                actionIDSelected,
                actionStartTime,
                offsetSelected);
            return;
        }

        if (offsetSelected < 0f)
        {
            AdjustEarlierRegions(actionStartTime, offsetSelected, indexSelected);
        }
        else
        {
            AdjustLaterRegions(actionStartTime, offsetSelected, indexSelected);
        }

        if (DataShortcuts.sim.timelineAdjustmentPatchLog)
            DumpModifiedRegions();
        RepositionActionButtons();
    }

    /// <summary>
    /// Restores the start-ordered layout in both lists with changed flags and offsets cleared, and
    /// returns the selected region's index. It returns -1 when the list is empty or the ID is
    /// missing. It also refreshes timelineRegionSelected with the cleared copy.
    /// </summary>
    private int ClearRegionChanges(int actionIDSelected)
    {
        int indexSelected = -1;

        timelineRegions.Clear();
        if (timelineRegionsModified.Count == 0)
            return indexSelected;
            
        timelineRegionsModified.Sort((x, y) => { return x.startTime.CompareTo(y.startTime); });
        timelineRegions.AddRange(timelineRegionsModified);

        for (int i = 0; i < timelineRegions.Count; i++)
        {
            var region = timelineRegions[i];
            region.changed = false;
            region.offset = 0;
            timelineRegions[i] = region;
            timelineRegionsModified[i] = region;

            if (actionIDSelected == region.actionID)
            {
                indexSelected = i;
                timelineRegionSelected = region;
            }
        }

        return indexSelected;
    }

    /// <summary>
    /// Clamps the selected region to its earliest allowed start, then walks backward pushing
    /// earlier regions out of overlap. Each track compares against its latest changed region, and
    /// the walk stops at the first locked region. Nothing more happens unless the selected region
    /// actually changed.
    /// </summary>
    private void AdjustEarlierRegions(float actionStartTime, float offsetSelected, int selectedIndex)
    {
        // Start by setting actual start time and offset for the selected action
        TimelineRegion regionSelected = AdjustSelectedRegion(
            actionStartTime, 
            offsetSelected, 
            selectedIndex, 
            GetMinStartTimes,
            Mathf.Max,
            CorrectEarlierOffset);
        if (!regionSelected.changed)
            return;

        // Skip locked actions
        if (regionSelected.locked)
            return;

        // Start from indices of the selected actions
        int indexPrimary = (regionSelected.primary ? selectedIndex : -1);
        // An index of -1 means that track has no moved region yet, so regions only on that track
        // are not pushed.
        int indexSecondary = (regionSelected.secondary ? selectedIndex : -1);

        for (int i = selectedIndex - 1; i >= 0; i--)
        {
            TimelineRegion actionB = timelineRegionsModified[i];

            // Stop altering actions if another lock has been encountered
            if (actionB.locked)
                break;

            // Handle double-track actions that must match earliest positions on both tracks
            if (actionB.primary && actionB.secondary)
            {
                // A double-track region must end before the earliest moved region on both tracks.
                // A track with nothing moved uses turn start plus maxActionTimePlacement as its
                // limit. When it moves, it becomes the reference for both tracks.
                CombatContext combat = Contexts.sharedInstance.combat;
                float fallback = combat.currentTurn.i * (float)combat.turnLength.i + DataShortcuts.sim.maxActionTimePlacement;
                float fallbackPrimary = (indexPrimary != -1 ? timelineRegionsModified[indexPrimary].startTime : fallback);
                float fallbackSecondary = (indexSecondary != -1 ? timelineRegionsModified[indexSecondary].startTime : fallback);
                float offsetNecessary = Mathf.Min(fallbackPrimary, fallbackSecondary) - actionB.endTime;
                // Stops the whole backward walk, not just this region, once a double-track region
                // needs no push.
                if (offsetNecessary > 0f || UtilityMath.RoughlyEqual(offsetNecessary, 0f, 0.0005f))
                    break;

                actionB.startTime += offsetNecessary;
                actionB.offset = offsetNecessary;
                actionB.changed = true;
                timelineRegionsModified[i] = actionB;

                indexPrimary = i;
                indexSecondary = i;
            }
            else
            {
                // Try adding results since the last change on the primary track
                if (actionB.primary && indexPrimary != -1)
                {
                    indexPrimary = PushRegionEarlier(actionB, i, indexPrimary);
                }

                // Try adding results since the last change on the secondary track
                if (actionB.secondary && indexSecondary != -1)
                {
                    indexSecondary = PushRegionEarlier(actionB, i, indexSecondary);
                }
            }
        }
    }

    /// <summary>
    /// Moves a region back so it ends where the track's reference region starts and returns its
    /// index as the new reference. Example: reference starts 3.0 and this region ends 3.4, so it
    /// moves by -0.4. When no push is needed (within 0.0005 s) the old reference index is returned.
    /// </summary>
    private int PushRegionEarlier(TimelineRegion region, int index, int trackIndex)
    {
        TimelineRegion regionOnTrack = timelineRegionsModified[trackIndex];
        float offsetNecessary = regionOnTrack.startTime - region.endTime;

        if (offsetNecessary > 0f || UtilityMath.RoughlyEqual(offsetNecessary, 0f, 0.0005f))
            return trackIndex;

        region.startTime += offsetNecessary;
        region.offset = offsetNecessary;
        region.changed = true;
        timelineRegionsModified[index] = region;

        return index;
    }

    /// <summary>
    /// Mirror of AdjustEarlierRegions. It clamps the selected region to its latest allowed start
    /// and walks forward pushing later regions so they start after the latest moved region on their
    /// tracks, stopping at a locked region.
    /// </summary>
    private void AdjustLaterRegions(float actionStartTime, float offsetSelected, int selectedIndex)
    {
        // Start by setting actual start time and offset for the selected action
        TimelineRegion regionSelected = AdjustSelectedRegion(
            actionStartTime,
            offsetSelected,
            selectedIndex,
            GetMaxStartTimes,
            Mathf.Min,
            CorrectLaterOffset);
        if (!regionSelected.changed)
            return;

        // Skip locked actions
        if (regionSelected.locked)
            return;

        // Start from indices of the selected actions
        int indexPrimary = (regionSelected.primary ? selectedIndex : -1);
        int indexSecondary = (regionSelected.secondary ? selectedIndex : -1);

        for (int i = selectedIndex + 1; i < timelineRegionsModified.Count; i++)
        {
            TimelineRegion actionB = timelineRegionsModified[i];

            // Stop altering actions if another lock has been encountered
            if (actionB.locked)
                break;

            // Handle double-track actions that must match earliest positions on both tracks
            if (actionB.primary && actionB.secondary)
            {
                CombatContext combat = Contexts.sharedInstance.combat;
                // For a double-track region, a track with nothing moved yet uses the turn start,
                // so that track sets no real limit.
                float fallback = combat.currentTurn.i * (float)combat.turnLength.i;
                float fallbackPrimary = (indexPrimary != -1 ? timelineRegionsModified[indexPrimary].endTime : fallback);
                float fallbackSecondary = (indexSecondary != -1 ? timelineRegionsModified[indexSecondary].endTime : fallback);
                float offsetNecessary = Mathf.Max(fallbackPrimary, fallbackSecondary) - actionB.startTime;
                if (offsetNecessary < 0f || UtilityMath.RoughlyEqual(offsetNecessary, 0f, 0.0005f))
                    break;

                actionB.startTime += offsetNecessary;
                actionB.offset = offsetNecessary;
                actionB.changed = true;
                timelineRegionsModified[i] = actionB;

                indexPrimary = i;
                indexSecondary = i;
            }
            else
            {
                // Try adding results since the last change on the primary track
                if (actionB.primary && indexPrimary != -1)
                {
                    indexPrimary = PushRegionLater(actionB, i, indexPrimary);
                }

                // Try adding results since the last change on the secondary track
                if (actionB.secondary && indexSecondary != -1)
                {
                    indexSecondary = PushRegionLater(actionB, i, indexSecondary);
                }
            }
        }
    }

    /// <summary>
    /// Moves a region forward so it starts where the track's reference region ends, and returns its
    /// index as the new reference. Example: reference ends 5.2 and this region starts 5.0, so it
    /// moves by +0.2.
    /// </summary>
    private int PushRegionLater(TimelineRegion region, int index, int trackIndex)
    {
        TimelineRegion regionOnTrack = timelineRegionsModified[trackIndex];
        float offsetNecessary = regionOnTrack.endTime - region.startTime;

        if (offsetNecessary < 0f || UtilityMath.RoughlyEqual(offsetNecessary, 0f, 0.0005f))
            return trackIndex;

        region.startTime += offsetNecessary;
        region.offset = offsetNecessary;
        region.changed = true;
        timelineRegionsModified[index] = region;

        return index;
    }

    /// <summary>
    /// Shared first step of both adjustment directions. getTimes gives per-track start limits, and
    /// minmax applies them: Max for earliest limits, Min for latest. correctOffset folds the
    /// clamping into the offset. If the corrected offset is about zero, or the region is locked or
    /// on no track, the region is returned with changed left false and callers stop.
    /// </summary>
    private TimelineRegion AdjustSelectedRegion(
        float actionStartTime, 
        float offsetSelected, 
        int selectedIndex, 
        System.Func<int, (float, float)> getTimes,
        System.Func<float, float, float> minmax,
        System.Func<float, float, float, float> correctOffset)
    {
        // Start by setting actual start time and offset for the selected action

        (float primary, float secondary) = getTimes(selectedIndex);

        // getTimes runs before this check, so its logging happens even for a locked region.
        if (timelineRegionSelected.locked)
            return timelineRegionSelected;

        bool advLog = DataShortcuts.sim.timelineAdjustmentPatchLog;
        if (advLog)
        {
            Debug.LogFormat("AdjustTimelineRegions adjusts selected region | action: A-{0} | primary start limit: {1:F3}s | secondary start limit: {2:F3}s",
                timelineRegionSelected.actionID,
                primary,
                secondary);
        }

        float startTime = actionStartTime;
        if (timelineRegionSelected.primary && timelineRegionSelected.secondary)
        {
            // A double-track region takes the stricter limit of both tracks. Example for earliest
            // starts: primary 11.5 and secondary 11.0 give 11.5.
            float limitMin = minmax(primary, secondary);
            startTime = minmax(limitMin, startTime);
        }
        else if (timelineRegionSelected.primary)
        {
            startTime = minmax(primary, startTime);
        }
        else if (timelineRegionSelected.secondary)
        {
            startTime = minmax(secondary, startTime);
        }
        else
        {
            return timelineRegionSelected;
        }

        // Example: earliest limit 2.0 and a drag to 1.6 with offset -0.4. The start clamps to 2.0
        // and the offset becomes -0.4 + 0.4 = 0, so nothing moves.
        float offset = correctOffset(startTime, actionStartTime, offsetSelected);
        if (UtilityMath.RoughlyEqual(offset, 0f, 0.0005f))
            return timelineRegionSelected;

        timelineRegionSelected.startTime = startTime;
        timelineRegionSelected.offset = offset;
        timelineRegionSelected.changed = true;
        timelineRegionsModified[selectedIndex] = timelineRegionSelected;

        if (advLog)
        {
            Debug.LogFormat("AdjustTimelineRegions adjusts selected region | action: A-{0} | action start time: {1:F3}s | offsetSelected: {2:F3}s | region start time: {3:F3}s | region offset: {4:F3}s",
                timelineRegionSelected.actionID,
                actionStartTime,
                offsetSelected,
                timelineRegionSelected.startTime,
                timelineRegionSelected.offset);
        }

        return timelineRegionSelected;
    }

    /// <summary>
    /// Computes the earliest start on each track for the region at selectedIndex by packing every
    /// earlier region end to end from the turn start. A locked region restarts its track's running
    /// time at its own start. Example: turn start 10, primary 1.5 s, secondary 1.0 s, then a 0.5 s
    /// double-track: both tracks reach max(11.5, 11.0) + 0.5 = 12.0.
    /// </summary>
    private (float, float) GetMinStartTimes(int selectedIndex)
    {
        CombatContext combat = Contexts.sharedInstance.combat;
        float startPrimary = combat.currentTurn.i * (float)combat.turnLength.i;
        float startSecondary = startPrimary;

        bool advLog = DataShortcuts.sim.timelineAdjustmentPatchLog;
        if (advLog)
        {
            sbTimeline.Clear();
            sbTimeline.AppendFormat("GetMinStartTimes | count: {0}", timelineRegionsModified.Count);
            sbTimeline.AppendFormat("\n  0 {0:F3}s {1:F3}s", startPrimary, startSecondary);
        }

        for (int i = 0; i < selectedIndex; i++)
        {
            TimelineRegion region = timelineRegionsModified[i];

            // Count double tracks toward both tracks' offsets
            if (region.primary && region.secondary)
            {
                // A double-track region begins at the later of both running times, or its own
                // start if locked, and advances both tracks by its duration.
                startSecondary = startPrimary = (region.locked ? region.startTime : Mathf.Max(startPrimary, startSecondary));
                startSecondary = startPrimary += region.duration;
                if (advLog)
                {
                    sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s {3:F3}s D{4}", i, startPrimary, startSecondary, region.duration, (region.locked ? "L" : ""));
                }
            }
            else
            {
                // Handle primary actions
                if (region.primary)
                {
                    startPrimary = (region.locked ? region.startTime : startPrimary);
                    startPrimary += region.duration;
                    if (advLog)
                    {
                        sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s {3:F3}s P{4}", i, startPrimary, startSecondary, region.duration, (region.locked ? "L" : ""));
                    }
                }

                // Handle secondary actions
                if (region.secondary)
                {
                    startSecondary = (region.locked ? region.startTime : startSecondary);
                    startSecondary += region.duration;
                    if (advLog)
                    {
                        sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s {3:F3}s S{4}", i, startPrimary, startSecondary, region.duration, (region.locked ? "L" : ""));
                    }
                }
            }
        }

        if (advLog)
        {
            Debug.Log(sbTimeline.ToString());
        }

        return (startPrimary, startSecondary);
    }

    /// <summary>
    /// Computes the latest start on each track for the region at selectedIndex, so that it and all
    /// later regions still fit before the placement limit. Each track may end at turn start plus
    /// maxActionTimePlacement plus the duration of its last region, so that last region can still
    /// start at the limit.
    /// </summary>
    private (float, float) GetMaxStartTimes(int selectedIndex)
    {
        CombatContext combat = Contexts.sharedInstance.combat;
        float startPrimary = combat.currentTurn.i * (float)combat.turnLength.i + DataShortcuts.sim.maxActionTimePlacement;
        float startSecondary = startPrimary + 0f;

        // Get bottom sublimits of each track for time warning
        float durationPrimaryLast = 0f;
        float durationSecondaryLast = 0f;

        bool advLog = DataShortcuts.sim.timelineAdjustmentPatchLog;
        // Finds the last region on each track, checking from the end back to the selected one. A
        // last region already starting past the limit moves that track's limit out to its start,
        // with a warning.
        for (int i = timelineRegionsModified.Count - 1; i >= selectedIndex; i--)
        {
            TimelineRegion region = timelineRegionsModified[i];
            if (region.primary && durationPrimaryLast == 0f)
            {
                durationPrimaryLast = region.duration;

                if (region.startTime > startPrimary)
                {
                    Debug.LogWarningFormat("AdjustTimelineRegions last action after max time placement | action ID: {0} ({1}) | action start time: {2:F3}s | track: primary | max placement: {3:F3}s", 
                        region.actionID,
                        region.actionKey,
                        region.startTime,
                        startPrimary);
                    startPrimary = region.startTime;
                }
            }

            if (region.secondary && durationSecondaryLast == 0f)
            {
                durationSecondaryLast = region.duration;

                if (region.startTime > startSecondary)
                {
                    Debug.LogWarningFormat("AdjustTimelineRegions last action after max time placement | action ID: {0} ({1}) | action start time: {2:F3}s | track: secondary | max placement: {3:F3}s",
                        region.actionID,
                        region.actionKey,
                        region.startTime,
                        startSecondary);
                    startSecondary = region.startTime;
                }
            }

            if (durationPrimaryLast != 0f && durationSecondaryLast != 0f)
                break;
        }

        // Example: turn start 10 and maxActionTimePlacement 4 give a limit of 14; a last primary
        // region of 1 s makes the track end 15.
        startPrimary += durationPrimaryLast;
        startSecondary += durationSecondaryLast;
        
        if (advLog)
        {
            sbTimeline.Clear();
            sbTimeline.AppendFormat("GetMaxStartTimes | count: {0}", timelineRegionsModified.Count);
            sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s", timelineRegionsModified.Count, startPrimary, startSecondary);
        }

        // Packs later regions backward from that end. In the example, the 1 s region lands at 14;
        // a selected region of 2 s then gets a latest start of 12. Locked regions pin their track
        // to their own start.
        for (int i = timelineRegionsModified.Count - 1; i > selectedIndex; i--)
        {
            TimelineRegion region = timelineRegionsModified[i];

            // Count double tracks toward both tracks' offsets
            if (region.primary && region.secondary)
            {
                float start = (region.locked ? region.startTime : Mathf.Min(startPrimary, startSecondary) - region.duration);
                startPrimary = start;
                startSecondary = start;
                if (advLog)
                {
                    sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s {3:F3}s D{4}", i, startPrimary, startSecondary, region.duration, (region.locked ? "L" : ""));
                }
            }
            else
            {
                if (region.primary)
                {
                    startPrimary = (region.locked ? region.startTime : startPrimary - region.duration);
                    if (advLog)
                    {
                        sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s {3:F3}s P{4}", i, startPrimary, startSecondary, region.duration, (region.locked ? "L" : ""));
                    }
                }

                if (region.secondary)
                {
                    startSecondary = (region.locked ? region.startTime :startSecondary - region.duration);
                    if (advLog)
                    {
                        sbTimeline.AppendFormat("\n  {0} {1:F3}s {2:F3}s {3:F3}s S{4}", i, startPrimary, startSecondary, region.duration, (region.locked ? "L" : ""));
                    }
                }
            }
        }

        if (advLog)
        {
            Debug.Log(sbTimeline.ToString());
        }

        TimelineRegion regionSelected = timelineRegionsModified[selectedIndex];
        return (startPrimary - regionSelected.duration, startSecondary - regionSelected.duration);
    }

    /// <summary>
    /// When clamping moved the start later than requested, the difference is added back, so the
    /// offset describes the real movement.
    /// </summary>
    private float CorrectEarlierOffset(float startTime, float actionStartTime, float offset)
    {
        if (startTime > actionStartTime)
            offset += startTime - actionStartTime;
        return offset;
    }

    /// <summary>
    /// When clamping moved the start earlier than requested, the negative difference is added,
    /// shrinking the positive offset to the real movement.
    /// </summary>
    private float CorrectLaterOffset(float startTime, float actionStartTime, float offset)
    {
        if (startTime < actionStartTime)
            offset += startTime - actionStartTime;
        return offset;
    }

    /// <summary>
    /// Writes only changed regions that have a bar and a live entity: bar x from the turn-relative
    /// start, and the entity's start time.
    /// </summary>
    private void RepositionActionButtons()
    {
        CombatContext combat = Contexts.sharedInstance.combat;
        float turnCurrent = combat.currentTurn.i;
        float turnLength = combat.turnLength.i;
        float timelineStart = turnLength * turnCurrent;

        // Reposition actions in timeline
        foreach (TimelineRegion region in timelineRegionsModified)
        {
            if (region.changed && helpersActionsPlanned.TryGetValue(region.actionID, out var helper))
            {
                var action = IDUtility.GetActionEntity(region.actionID);
                if (action != null && !action.isDisposed)
                {
                    float startTimeDisplayed = region.startTime - timelineStart;
                    float horizontalStart = timelineOffsetLeft + startTimeDisplayed * timelineSecondSize;
                    UtilityTransform.SetPositionLocalX(helper.transform, horizontalStart);
                    action.ReplaceStartTime(region.startTime);
                }
            }
        }
    }

    /// <summary>
    /// Logs one line per modified region: an asterisk for changed, L or U for locked or unlocked,
    /// then offset, start and duration.
    /// </summary>
    private void DumpModifiedRegions()
    {
        if (DataShortcuts.sim.timelineAdjustmentPatchLog)
        {
            sbTimeline.Clear();

            foreach (var region in timelineRegionsModified)
            {
                sbTimeline.AppendFormat("\n  {0}A-{1} ({2}) {3} {4:F3}s {5:F3}s {6:F3}s", region.changed ? '*' : ' ', region.actionID, region.actionKey, (region.locked ? 'L' : 'U'), region.offset, region.startTime, region.duration);
            }

            Debug.Log(sbTimeline.ToString());
        }
    }
}
