/*
 * Drives a world-anchored combat targeting marker that shows either a full readout (effectiveness
 * fill, tinted widgets, distance/damage/scatter text and an optional developer breakdown) or a
 * compact two-line readout of time and distance. Callers push data through OnRangeChange,
 * OnRangeChangeCompact or OnWaitPainting, which go through OnRangeChangeBase and/or OnSimpleChange
 * to make sure the view is entered, pick which holder is active and choose whether the anchor
 * follows the cursor or a custom transform. Those calls only set targets such as fillTargetLast,
 * lockAnimationTarget and anchorTargetCustomPosFinal. UpdateActive eases the visuals toward those
 * targets every frame and depends on the anchor transform created in Start.
 */
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;

public class CIViewCombatMarkerTargeting : CIView
{
    /// <summary>
    /// Set to the instance that last ran Awake, giving static access to the view.
    /// </summary>
    public static CIViewCombatMarkerTargeting ins;

    public CIWorldAnchor anchor;

    public GameObject compactHolder;
    /// <summary>
    /// Compact-mode elements shown only while a target is locked; set up in Start, animated each
    /// frame and toggled in OnSimpleChange.
    /// </summary>
    public List<CIHolderHideable> compactHideablesLocked;
    public List<UIWidget> compactWidgetsTinted;
    public UILabel compactLabelPrimary;
    public UILabel compactLabelSecondary;

    public GameObject secondaryTargetHolder;

    /// <summary>
    /// Full-mode counterparts of the compact hideables, toggled by the locked flag in
    /// OnRangeChange.
    /// </summary>
    public List<CIHolderHideable> fullHideablesLocked;
    public UILabel labelEffectivenessNew;
    /// <summary>
    /// Fill amounts are eased toward fillTargetLast each frame rather than set directly.
    /// </summary>
    public List<UISprite> spritesFillEffectiveness;
    public List<UIWidget> widgetsColoredEffectiveness;
    public List<UIWidget> widgetsColoredEffectivenessSecondary;
    /// <summary>
    /// Fill amounts follow lockValue, so they sweep to 1 on lock and back to 0 on release.
    /// </summary>
    public List<UISprite> spritesFilledTargetLock;
    public UILabel labelDetailLeft;
    public UILabel labelDetailRight;

    [Space(8f)] 
    public GameObject holderFalloff;

    /// <summary>
    /// The fill target is pow(effectiveness, clamp(power, 0.1, 10)) * mul; for example,
    /// effectiveness 0.5 with power 2 and mul 1 gives a fill of 0.25.
    /// </summary>
    public float effectivenessPower = 1f;
    public float effectivenessMul = 1f;

    public Vector3 labelDetailTopFrom;
    public Vector3 labelDetailTopTo;
    public Vector3 labelDetailBottomFrom;
    public Vector3 labelDetailBottomTo;

    public float damagePower = 1f;
    public float damageMul = 1f;
    /// <summary>
    /// Sampled at 0 for good or valid states and toward 1 for poor or invalid ones; the full
    /// readout samples at 1 minus ranged effectiveness.
    /// </summary>
    public Gradient damageGradient;
    public Gradient damageGradientSecondary;

    public UIWidget warningTargetWidget;
    private bool distanceSuboptimal;
    private bool coverageSuboptimal;
    private bool hintVisible;
    /// <summary>
    /// Eased toward lockAnimationTarget, which is 1 when locked and 0 otherwise.
    /// </summary>
    private float lockValue;
    private float lockAnimationTarget;
    /// <summary>
    /// Tracks which transform the anchor currently follows, so the anchor is reassigned only when
    /// the mode actually changes.
    /// </summary>
    private bool anchorLockedToCursor;
    /// <summary>
    /// Created in Start and eased toward anchorTargetCustomPosFinal every frame.
    /// </summary>
    private Transform anchorTargetCustom;
    private Vector3 anchorTargetCustomPosFinal;
    private Vector3 targetPositionLast;

    /// <summary>
    /// The warning factor jumps to warningTargetLimit and decays at this rate per unscaled second.
    /// Because alpha is clamped to 1, a limit of 2 and a speed of 1 hold full opacity for about one
    /// second, then fade over the next second.
    /// </summary>
    public float warningTargetSpeed = 1f;
    public float warningTargetLimit = 2f;

    private float warningTargetFactor;
    /// <summary>
    /// Reused for every text build and cleared before each one.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    private float fillTargetLast;
    
    /// <summary>
    /// Smoothing time for label alphas, lock fill and anchor movement.
    /// </summary>
    public float detailAnimationTime = 0.1f;
    
    /// <summary>
    /// When set, the right detail label stays visible regardless of input.
    /// </summary>
    public static bool detailVisiblePermanently;

    /// <summary>
    /// True only after some instance has registered in Awake and the application is playing.
    /// </summary>
    static bool IsSafe()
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
        // The anchor follows this transform by default; parenting it under the overlay target
        // holder keeps it with the other overlay targets.
        anchorTargetCustom = new GameObject("UI_Overlay_Targeting").transform;
        anchorTargetCustom.parent = CIHelperOverlays.targetHolder;
        anchor.target = anchorTargetCustom;

        // Setup runs here so every hideable is prepared before UpdateActive starts calling Animate
        // on it.
        foreach (var hideable in compactHideablesLocked)
        {
            hideable.Setup();
        }
        
        foreach (var hideable in fullHideablesLocked)
        {
            hideable.Setup();
        }
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();

        // Label fades and lock fill animate only while the full readout is shown; in compact mode
        // they keep their last values.
        if (holderFalloff.activeSelf)
        {
            bool detailShouldBeVisible = DataShortcuts.debug.developerMode && DataShortcuts.debug.debugWeapons;
            // The right label is shown when the permanent flag is set, the toggle-target button is
            // held, or developer weapon debugging is on.
            bool detailAlwaysVisible = detailVisiblePermanently || InputHelper.player.GetButton(InputAction.CombatToggleTarget) || detailShouldBeVisible;
            labelDetailRight.alpha = UtilityEasing.SmoothOverTime(labelDetailRight.alpha, detailAlwaysVisible ? 1f : 0f, detailAnimationTime);
            labelDetailLeft.alpha = UtilityEasing.SmoothOverTime(labelDetailLeft.alpha, hintVisible ? 1f : 0f, detailAnimationTime);

            // Skips writing the sprite fills once the lock value has settled.
            if (!UtilityMath.RoughlyEqual(lockValue, lockAnimationTarget))
            {
                lockValue = UtilityEasing.SmoothOverTime(lockValue, lockAnimationTarget, detailAnimationTime);

                for (int i = 0; i < spritesFilledTargetLock.Count; i++)
                {
                    spritesFilledTargetLock[i].fillAmount = lockValue;
                }
            }
        }

        // Runs every frame; in unlocked mode OnRangeChangeBase has already snapped the transform
        // to its target, so this only has visible effect while locked.
        UtilityEasing.SmoothOverTime(anchorTargetCustom, anchorTargetCustomPosFinal, detailAnimationTime);

        // Uses unscaled time, so the fade continues at the same pace regardless of Time.timeScale.
        warningTargetFactor = Mathf.MoveTowards(warningTargetFactor, 0f, Time.unscaledDeltaTime * warningTargetSpeed);
        warningTargetWidget.alpha = Mathf.Clamp01(warningTargetFactor);

        for (int i = 0; i < spritesFillEffectiveness.Count; i++)
        {
            var sprite = spritesFillEffectiveness[i];
            // Uses a fixed 0.1 smoothing time rather than detailAnimationTime.
            sprite.fillAmount = UtilityEasing.SmoothOverTime(sprite.fillAmount, fillTargetLast, 0.1f);
        }

        foreach (var hideable in compactHideablesLocked)
        {
            hideable.Animate();
        }

        foreach (var hideable in fullHideablesLocked)
        {
            hideable.Animate();
        }

        // Mirrors the static secondary-point flag, calling SetActive only when the state differs.
        if (secondaryTargetHolder.activeSelf != InputCombatTargetingUtility.targetedPointSecondaryUsed)
        {
            secondaryTargetHolder.SetActive(InputCombatTargetingUtility.targetedPointSecondaryUsed);
        }
    }

    /// <summary>
    /// Restarts the warning fade from its limit, shows the widget at full alpha and raises a shared
    /// popup on it.
    /// </summary>
    public void OnTargetWarning()
    {
        warningTargetFactor = warningTargetLimit;
        warningTargetWidget.alpha = 1f;

        CIViewSharedPopups.AddPopupOnWidget(warningTargetWidget, Vector3.zero, 0f);
    }

    public void OnUIMode(PhantomBrigade.Input.Components.CombatUIModes mode)
    {
        
    }

    /// <summary>
    /// The anchor follows the cursor visibility holder when locked and the custom transform
    /// otherwise.
    /// </summary>
    public void LockToCursor(bool locked)
    {
        anchorLockedToCursor = locked;
        anchor.target = locked ? GameCursorSystem.GetCursorVisibilityHolder().transform : anchorTargetCustom;
    }

    /// <summary>
    /// Shows wait time and distance in compact form, tinted as valid and with the locked hideables
    /// hidden. For example, time 2.34 and distance 12.6 show "2.3" seconds and "13" meters; any
    /// time at or below 0 shows a dash.
    /// </summary>
    public void OnWaitPainting(float distance, float time)
    {
        int distanceRounded = Mathf.RoundToInt(distance);

        string postfixSecond = Txt.Get("ui_combat", "unit_postfix_seconds");
        string postfixMeter = Txt.Get("ui_combat", "unit_postfix_meters");
        
        string stringPrimary = time <= 0f ? "—" : $"{time:0.#} [bb]{postfixSecond}";
        string stringSecondary = $"{distanceRounded} [bb]{postfixMeter}";

        // Forces cursor-following even though no OnRangeChangeBase call happens here.
        if (!anchorLockedToCursor)
        {
            LockToCursor(true);
        }

        OnSimpleChange(stringPrimary, stringSecondary, true, false);
    }
    
    /// <summary>
    /// Shared entry for both range readouts. It enters the view if needed, sets the lock animation
    /// target and switches the anchor between the cursor (unlocked) and the custom transform
    /// (locked).
    /// </summary>
    public void OnRangeChangeBase(bool targetLocked, Vector3 targetPosition = new Vector3())
    {
        if (!entered)
        {
            TryEntry();
        }

        lockAnimationTarget = targetLocked ? 1f : 0f;
        bool lockToCursorNew = !targetLocked;

        if (lockToCursorNew != anchorLockedToCursor)
        {
            LockToCursor(lockToCursorNew);
        }

        // When locked, the custom transform eases toward the target point. When unlocked, it is
        // snapped to the cursor, so a later lock eases from the cursor rather than from an old
        // target.
        if (targetLocked)
        {
            anchorTargetCustomPosFinal = targetPosition;
            targetPositionLast = targetPosition;
        }
        else
        {
            Vector3 positionCursor = GameCursorSystem.GetCursorVisibilityHolder().transform.position;
            anchorTargetCustomPosFinal = positionCursor;
            anchorTargetCustom.position = positionCursor;
        }
    }

    /// <summary>
    /// Builds the full readout: it activates holderFalloff, hides the compact holder, sets the fill
    /// target and tint, writes the hint and detail labels, and shows the locked hideables only when
    /// locked.
    /// </summary>
    public void OnRangeChange(float effectivenessExact, float damageExact, float coverageExact, float angle, float distance, bool occluded, bool targetLocked, Vector3 targetPosition = new Vector3(), EquipmentEntity part = null, DataBlockSubsystemProjectile_V2 projectileData = null)
    {
        OnRangeChangeBase(targetLocked, targetPosition);
        
        if (!holderFalloff.activeSelf)
        {
            holderFalloff.SetActive(true);
        }

        if (compactHolder.activeSelf)
        {
            compactHolder.SetActive(false);
        }

        var developerMode = DataShortcuts.debug.developerMode;
        var efficiencyPrediction = DataShortcuts.ui.efficiencyPrediction;
        var developerDebug = developerMode && DataShortcuts.debug.debugWeapons;

        var effectivenessData = part != null && part.hasEffectivenessData ? part.effectivenessData : null;
        // With no effectiveness data, the distance always counts as optimal. Otherwise it must lie
        // between ranges.y and ranges.z inclusive; for example, with y = 20 and z = 60, a distance
        // of 40 qualifies.
        var inRangeOptimal = effectivenessData == null || (distance >= effectivenessData.ranges.y && distance <= effectivenessData.ranges.z);

        // Show effectiveness in ranges only
        float effectivenessRanged = effectivenessExact;

        if (effectivenessData != null)
        {
            // Scales effectiveness for display only. For example, 0.6 with a multiplier of 1.5
            // gives 0.9, and 0.8 would clamp to 1.
            effectivenessRanged = Mathf.Clamp01(effectivenessExact * effectivenessData.uiMultiplier);
        }

        // The fill uses the raw effectiveness rather than the scaled value, and a locked target
        // always shows a full fill.
        fillTargetLast = Mathf.Pow(effectivenessExact, Mathf.Clamp(effectivenessPower, 0.1f, 10f)) * effectivenessMul;

        if (targetLocked)
        {
            fillTargetLast = 1f;
        }

        Color colorEffectiveness = damageGradient.Evaluate(1f - effectivenessRanged);

        for (int i = 0; i < widgetsColoredEffectiveness.Count; i++)
        {
            var widget = widgetsColoredEffectiveness[i];
            // Only the hue changes; each widget keeps its current alpha.
            widget.color = colorEffectiveness.WithAlpha(widget.alpha);
        }

        labelEffectivenessNew.text = Mathf.RoundToInt(effectivenessRanged * 100f).ToString();

        // The left label's text is rebuilt only while the hint is shown; its fade in and out is
        // handled in UpdateActive.
        hintVisible = inRangeOptimal || occluded;

        if (hintVisible)
        {
            sb.Clear();
            
            if (inRangeOptimal)
            {
                sb.Append(Txt.Get("ui_combat", "targeting_optimal_range"));
            }

            if (occluded)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }

                sb.Append(Txt.Get("ui_combat", "targeting_blocked"));
            }

            labelDetailLeft.text = sb.ToString();
        }

        // The right label always lists rounded distance and damage percent, plus scatter only when
        // coverage is below 1.
        sb.Clear();
        sb.Append(Mathf.RoundToInt(distance));
        sb.Append("[bb] " + Txt.Get("ui_combat", "unit_postfix_meters") + "[ff]\n");
        sb.Append(Mathf.RoundToInt(damageExact * 100f));
        sb.Append("%[bb] " + Txt.Get("ui_combat", "targeting_damage") + "[ff]\n");

        if (coverageExact < 1f)
        {
            if (efficiencyPrediction.coverageInv)
            {
                // With inversion on, a coverage of 0.7 displays as 30%.
                coverageExact = 1f - coverageExact;
            }

            sb.Append(Mathf.RoundToInt(coverageExact * 100f));
            sb.Append("%[bb] " + Txt.Get("ui_combat", "targeting_scatter") + "[ff]\n");
        }

        // The developer breakdown is appended only when debug weapons are enabled and the part has
        // effectiveness data.
        if (effectivenessData != null && developerDebug)
        {
            if (!UtilityMath.RoughlyEqual(effectivenessData.uiMultiplier, 1f))
            {
                sb.Append("\n");
                sb.Append(Mathf.RoundToInt(effectivenessExact * 100f));
                sb.Append("%[bb] Raw current effectiveness[ff]");
            }

            sb.Append("\n");
            sb.Append(Mathf.RoundToInt(effectivenessData.peakValue * 100f));
            sb.Append("%[bb] Peak effectiveness (");
            sb.Append(effectivenessData.peakDistance.ToString("0.##"));
            sb.Append(" m)[ff]");
            
            float rangeMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", part);
            float rangeMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", part);
            float rangeDelta = rangeMax - rangeMin;
            // Falls back to 1 when the range limits are equal, so the division stays finite. For
            // example, min 10, max 50 and distance 30 give a curve time of 0.5.
            if (UtilityMath.RoughlyEqual(rangeDelta, 0f)) rangeDelta = 1f;
            float normalizedDistance = Mathf.Clamp01((distance - rangeMin) / rangeDelta);
            
            sb.Append("\n");
            sb.Append(normalizedDistance.ToString("0.##"));
            sb.Append("[bb] curve time[ff]");

            sb.Append("\n\n[bb]UI Multiplier: [ff]");
            sb.Append(effectivenessData.uiMultiplier.ToString("0.##"));

            sb.Append("\n[bb]Ranges: [ff]");
            sb.Append(effectivenessData.ranges.x.ToString("0.##"));
            sb.Append(" — ");
            sb.Append(effectivenessData.ranges.y.ToString("0.##"));
            sb.Append(" — ");
            sb.Append(effectivenessData.ranges.z.ToString("0.##"));
            sb.Append(" — ");
            sb.Append(effectivenessData.ranges.w.ToString("0.##"));

            if (projectileData != null)
            {
                float boundaryThreshold = efficiencyPrediction.boundaryThreshold;
                float optimumThreshold = efficiencyPrediction.optimumThreshold;

                if (projectileData.uiOptimumThreshold != null)
                {
                    // A projectile override replaces both thresholds, with the boundary at a
                    // quarter of the optimum; for example, an optimum of 0.8 gives a boundary of
                    // 0.2.
                    float optimumOverride = Mathf.Clamp01(projectileData.uiOptimumThreshold.f);
                    boundaryThreshold = optimumOverride * 0.25f;
                    optimumThreshold = optimumOverride;
                }

                sb.Append("\n");
                sb.Append(Mathf.RoundToInt(boundaryThreshold * 100f));
                sb.Append("% — ");
                sb.Append(Mathf.RoundToInt(optimumThreshold * 100f));
                sb.Append("%[bb] Efficiency thresholds");

                if (projectileData.falloffGlobal != null)
                {
                    // The gradient size is at least 1 m, and the start can be offset by the part's
                    // maximum range. For example, start 5 offset by max 50 gives 55; with size 20,
                    // a distance of 65 has progress 10 and shows 50%.
                    float rangeFalloffGradientSize = Mathf.Max(1f, projectileData.falloffGlobal.gradientSize);
                    float rangeFalloffStart = projectileData.falloffGlobal.rangeStart;

                    if (projectileData.falloffGlobal.rangeStartFromStat)
                    {
                        rangeFalloffStart += rangeMax;
                    }

                    if (distance >= rangeFalloffStart)
                    {
                        float falloffProgress = distance - rangeFalloffStart;
                        float falloffRatio = 1f - Mathf.Clamp01(falloffProgress / rangeFalloffGradientSize);

                        sb.Append("\n");
                        sb.Append(Mathf.RoundToInt(falloffRatio * 100f));
                        sb.Append("%[bb] Damage drop from distance (");
                        sb.Append(rangeFalloffStart.ToString("0.##"));
                        sb.Append(" — ");
                        sb.Append((rangeFalloffStart + rangeFalloffGradientSize).ToString("0.##"));
                        sb.Append(" m)");
                    }
                }

                if (projectileData.uiCoverageWeight != null && projectileData.uiCoverageWeight.f < 1f)
                {
                    sb.Append("\n");
                    sb.Append(Mathf.RoundToInt(projectileData.uiCoverageWeight.f * 100f));

                    if (efficiencyPrediction.coverageWeightOffset)
                    {
                        // The extra target size is (1 - weight) * 10 m, so a weight of 0.7 shows 3
                        // m.
                        float coverageWeightOffsetSize = (1f - projectileData.uiCoverageWeight.f) * 10f;
                        sb.Append("%[bb] Coverage weight (2.5 + ");
                        sb.Append(coverageWeightOffsetSize.ToString("0.##"));
                        sb.Append(" m target size)");
                    }
                    else
                    {
                        sb.Append("%[bb] Coverage weight[ff]");
                    }
                }
            }

            // Coverage stat x above 0.5 acts as the flag selecting which coverage summary is
            // appended.
            if (effectivenessData.coverageStats.x > 0.5f)
            {
                sb.Append("\n\n[bb]Coverage losses present\n[ff]");
                sb.Append(angle.ToString("0.##"));
                sb.Append("[bb] angle[ff]");
                sb.Append("\n");
                sb.Append(Mathf.RoundToInt(effectivenessData.coverageStats.w * 100f));
                sb.Append("%[bb] damage at coverage drop[ff]");
                sb.Append("\n");
                sb.Append(effectivenessData.coverageStats.z.ToString("0.##"));
                sb.Append("[bb] curve time at coverage drop[ff]");
                sb.Append("\n");
                sb.Append(effectivenessData.coverageStats.y.ToString("0.##"));
                sb.Append("[bb] m at coverage drop[ff]");
            }
            else
            {
                sb.Append("\n\n[bb]No coverage losses\n[ff]");
                sb.Append(angle.ToString("0.##"));
                sb.Append("%[bb] angle[ff]");
            }
        }

        labelDetailRight.text = sb.ToString();

        for (int i = 0; i < fullHideablesLocked.Count; i++)
        {
            var hideable = fullHideablesLocked[i];
            hideable.SetVisible(targetLocked);
        }
    }

    private readonly float divpi = Mathf.PI / 2f;

    /// <summary>
    /// Compact range readout. A distance below distanceMin or above distanceMax is invalid and adds
    /// a reason line, "too close" when below the minimum and "out of range" otherwise; both bounds
    /// themselves count as valid.
    /// </summary>
    public void OnRangeChangeCompact(float distance, float distanceMin, float distanceMax, float time, bool targetLocked, Vector3 targetPosition = new Vector3())
    {
        OnRangeChangeBase(targetLocked, targetPosition);

        bool distanceTooClose = distance < distanceMin;
        bool distanceTooFar = distance > distanceMax;
        bool distanceInBounds = !distanceTooClose && !distanceTooFar;

        int distanceRounded = Mathf.RoundToInt(distance);

        string keyReason = distanceTooClose ? "targeting_too_close" : "targeting_out_of_range";
        string postfixSeconds = Txt.Get("ui_combat", "unit_postfix_seconds");
        string postfixMeters = Txt.Get("ui_combat", "unit_postfix_meters");
        string reason = distanceInBounds ? null : Txt.Get("ui_combat", keyReason);

        string stringPrimary = time <= 0f ? "—" : $"{time:0.#} [bb]{postfixSeconds}";
        string stringSecondary = distanceInBounds ? $"{distanceRounded} [bb]{postfixMeters}" : $"{distanceRounded} [bb]{postfixMeters}\n{reason}";

        OnSimpleChange(stringPrimary, stringSecondary, distanceInBounds, targetLocked);
    }

    /// <summary>
    /// Switches to the compact holder, tints the compact widgets by validity, sets both labels and
    /// shows the locked hideables only when locked.
    /// </summary>
    private void OnSimpleChange(string textPrimary, string textSecondary, bool valid, bool locked)
    {
        if (!entered)
        {
            TryEntry();
        }

        if (holderFalloff.activeSelf)
        {
            holderFalloff.SetActive(false);
        }

        if (!compactHolder.activeSelf)
        {
            compactHolder.SetActive(true);
        }

        // Valid states sample the gradient at 0 and invalid states at 1, matching the ends used by
        // the full readout.
        var colorReplacement = damageGradient.Evaluate(valid ? 0f : 1f);

        for (int i = 0; i < compactWidgetsTinted.Count; i++)
        {
            var widget = compactWidgetsTinted[i];
            widget.color = colorReplacement.WithAlpha(widget.alpha);
        }

        compactLabelPrimary.text = textPrimary;
        compactLabelSecondary.text = textSecondary;

        for (int i = 0; i < compactHideablesLocked.Count; i++)
        {
            var hideable = compactHideablesLocked[i];
            hideable.SetVisible(locked);
        }
    }
}
