using Entitas;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Sirenix.OdinInspector;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

/// <summary>
/// Draws a weapon's range ruler as a row of vertical bars, one per segment, whose height shows
/// relative effect at that distance.
/// </summary>
public class CIHelperLoadoutPartRange : MonoBehaviour
{
    //References
    private const string onValueChanged = "Redraw";
    /// <summary> Widget for queuing redraws </summary>
    public UIWidget widget;
    /// <summary> Curve for how the final value of the range will be multiplied according to distance </summary>
    public AnimationCurve damageFalloff = new AnimationCurve(new Keyframe[]{ new Keyframe(0f, 0f), new Keyframe(1f, 0f) });
    /// <summary> Whether the falloff curve is evaluated based on relative position within range </summary>
    public bool damageFalloffUsed = false;
    /// <summary> Data container for damage falloff that'll affect both the main and secondary range stat </summary>
    public DataBlockProjectileDamageFalloffGlobal damageFalloffGlobal;
    /// <summary> Angle used to estimate how coverage reduces the effect with distance </summary>
    public float angle = 30f;
    /// <summary> Range stat that indicates where the range of the item normally ends </summary>
    public float rangeStatMin = 30f;
    /// <summary> Range stat that indicates maximum distance at which item deals damage or is within max range </summary>
    public float rangeStatMax = 45f;
    /// <summary> Maximum distance in meters that'll be displayed on the range ruler </summary>
    public float rangeVisualLimit = 150f;
    /// <summary> Whether to display a secondary range reduced by coverage </summary>
    public bool coverageUsed = false;
    /// <summary> Labels that will indicate the current tile-equivalent in world space that the range ruler specifies. </summary>
    public UILabel labelRange;
    /// <summary> Collection the range segment sprites are drawn into </summary>
    public UISpriteCollection spriteCollection;
    /// <summary> Width of the sprite that specifies the range loosely based on 1m or 1 tile per stepSpacing of normally 4 px </summary>
    public int frameWidth = 172;
    /// <summary> Height of the sprite that specifies the range loosely based on 1m or 1 tile per stepSpacing of normally 4 px </summary>
    public int frameHeight = 56;
    /// <summary> Number of distance segments that will be displayed on the range ruler. With stepSpacing of 4 px each segment occupies that many pixels</summary>
    public int stepSpacing = 4;
    /// <summary> How many pixels of each distance segment will be filled once the segment has been decided to be filled (applies to both unanimated colored sprites on the ruler) </summary>
    public int stepWidth = 2;
    /// <summary> Sprite name for the range segments </summary>
    public string spriteName = "rect_fill";
    /// <summary> Main stat range segment fill color at lowest intensity </summary>
    public Color colorMinMain = UtilityColor.WithAlpha(Color.white, 1f);
    /// <summary> Main stat range segment fill color at highest intensity </summary>
    public Color colorMaxMain = UtilityColor.WithAlpha(Color.white, 1f);
    /// <summary> Coverage range segment fill color at lowest intensity </summary>
    public Color colorMinCoverage = UtilityColor.WithAlpha(Color.white, 1f);
    /// <summary> Coverage range segment fill color at highest intensity </summary>
    public Color colorMaxCoverage = UtilityColor.WithAlpha(Color.white, 1f);
    /// <summary> Indicates how far secondary range segments should be displaced on the x-axis. Slight displacement helps with aesthetics. </summary>
    public int stepOffsetCoverage = 0;
    /// <summary> Indicates if range segments facing right or left </summary>
    public UIBasicSprite.Flip spriteFlip;
    /// <summary> Local x positions between which the distance hint labels are spread </summary>
    public Vector2 labelDistanceHintSpread = new Vector2(4f, 340f);
    /// <summary> Labels that indicate range tiles at fixed intervals on the range ruler when CIHelperLoadoutPartRange.Redraw() is called </summary>
    public List<UILabel> labelsDistanceHints = new List<UILabel>();

    /// <summary>
    /// Recomputes hint labels, clamps the range fields, then rebuilds every segment sprite from
    /// scratch.
    /// </summary>
    public void Redraw()
    {
        if (labelsDistanceHints != null)
        {
            // iend is Count - 1, so the first hint reads 0 and the last reads rangeVisualLimit.
            // With a single label iend is 0 and the progress is 0/0, which is NaN.
            for (int i = 0, iend = labelsDistanceHints.Count - 1; i <= iend; i += 1)
            {
                UILabel hint = labelsDistanceHints[i];
                // With 4 labels and a limit of 150, the hints read 0, 50, 100 and 150.
                float hintProgress = (float)i / (float)iend;
                float hintDistance = hintProgress * rangeVisualLimit;
                hint.text = Mathf.RoundToInt(hintDistance).ToString();

                float hintDisplacement = Mathf.Lerp(labelDistanceHintSpread.x, labelDistanceHintSpread.y, hintProgress);
                UtilityTransform.SetPositionLocalX(hint.transform, hintDisplacement);
            }
        }

        // Clamping runs after the hint labels are written, so an out-of-range limit shows
        // unclamped hint text for this redraw.
        rangeVisualLimit = Mathf.Clamp(rangeVisualLimit, 12f, 300f);
        rangeStatMin = Mathf.Clamp(rangeStatMin, 1f, 120f);
        // Keeps max at least 1 above min, so localRange below is never zero; both end up inside 1
        // to 120.
        rangeStatMax = Mathf.Clamp(rangeStatMax, rangeStatMin + 1f, 120f);

        spriteCollection.Clear();
        // The default 172 px frame and 4 px spacing give 43 segments; with a 150 m limit each
        // covers about 3.49 m.
        int rangeSegments = Mathf.FloorToInt((float)frameWidth / (float)stepSpacing);
        float distancePerSegment = rangeVisualLimit / rangeSegments;
        int indexMainMin = -1, indexCoverageMin = -1;

        AnimationCurve damageCoverageCurve = DataShortcuts.sim.damageCoverageApproximation.curve;
        bool doCurveModificationDamage = damageFalloffGlobal != null;

        for (int i = 0; i < rangeSegments; i++)
        {
            float rangeSegmentDistance = i * distancePerSegment;
            // Both ends are inclusive, so a segment exactly at min or max counts as in range.
            bool rangeSegmentWithinStat = rangeSegmentDistance >= rangeStatMin && rangeSegmentDistance <= rangeStatMax;

            float rangeSegmentProgressMain = 0f;

            if (rangeSegmentWithinStat)
            {
                if (damageFalloffUsed)
                {
                    float localDist = rangeSegmentDistance - rangeStatMin;
                    float localRange = rangeStatMax - rangeStatMin;
                    // Maps the span from min to max onto 0 to 1 for the falloff curve; with min 30
                    // and max 45, a segment at 37.5 m evaluates at 0.5.
                    float localProgress = localDist / localRange;
                    rangeSegmentProgressMain = Mathf.Clamp01(damageFalloff.Evaluate(localProgress)); 
                }
                else
                {
                    rangeSegmentProgressMain = 1f;
                }
            }
            else
            {
                if (damageFalloffUsed)
                {
                    // Outside the stat span the curve is read only at its ends: 0 before min, 1
                    // past max.
                    float normalizedDistance = (rangeSegmentDistance >= rangeStatMax ? 1f : 0f);
                    rangeSegmentProgressMain = Mathf.Clamp01(damageFalloff.Evaluate(normalizedDistance));
                }
                else
                {
                    rangeSegmentProgressMain = 0f;
                }
            }

            if (doCurveModificationDamage)
            {
                // The global falloff scales the main value, and through it the coverage value too,
                // since coverage starts from it.
                rangeSegmentProgressMain *= damageFalloffGlobal.GetDamageMultiplier(rangeStatMax, rangeSegmentDistance);
            }

            float rangeSegmentProgressCoverage = rangeSegmentProgressMain;

            if (coverageUsed)
            {
                // Mathf.Tan is in radians

                float coverageEffect = 1f;
                // Distance 0 is skipped so the aperture is never zero when dividing.
                if (rangeSegmentDistance > 0f)
                {
                    float heightCoverEdge = 2.5f;
                    float angleRadians = (90f - angle * 0.5f) * Mathf.Deg2Rad;
                    float aperture = rangeSegmentDistance / Mathf.Tan(angleRadians);
                    // The aperture is the half-width of a cone of the given angle at this
                    // distance; any part beyond the 2.5 edge height is lost. With angle 30 at 20 m
                    // the aperture is about 5.36, giving about 0.47.
                    coverageEffect = 1f - Mathf.Max(0f, aperture - heightCoverEdge) / aperture;
                    coverageEffect = Mathf.Clamp01(coverageEffect);
                }

                coverageEffect = damageCoverageCurve.Evaluate(coverageEffect);
                rangeSegmentProgressCoverage = Mathf.Clamp01(rangeSegmentProgressMain * coverageEffect);
            }

            // When coverage changes nothing, one bar in the main colors is drawn; otherwise the
            // taller bar takes the coverage colors and the main colors go to the coverage bar.
            bool sameSizeMarkers = UtilityMath.RoughlyEqual(rangeSegmentProgressMain, rangeSegmentProgressCoverage);

            if (rangeSegmentProgressMain > 0f)
            {
                // z index equals the segment index; coverage bars add 1000 so they always sort
                // after every main bar.
                int zIndex = i;
                Color colorSegment = sameSizeMarkers ? Color.Lerp(colorMinMain, colorMaxMain, rangeSegmentProgressMain) : Color.Lerp(colorMinCoverage, colorMaxCoverage, rangeSegmentProgressMain);
                // Bar height is the progress times frameHeight, so a full-effect segment fills the
                // 56 px frame.
                spriteCollection.AddSprite(zIndex, spriteName, new Vector2(i * stepSpacing, 0f), stepWidth, Mathf.RoundToInt(rangeSegmentProgressMain * frameHeight), colorSegment, new Vector2(0f, 0f), 0f, UIBasicSprite.Type.Simple, this.spriteFlip);
                if (indexMainMin < 0) indexMainMin = i;
            }

            if (!sameSizeMarkers && rangeSegmentProgressCoverage > 0f)
            {
                int zIndex = i + 1000;
                Color colorSegment = Color.Lerp(colorMinMain, colorMaxMain, rangeSegmentProgressCoverage);
                if (!rangeSegmentWithinStat)
                    colorSegment = UtilityColor.WithAlpha(colorSegment, 0.8f);
                spriteCollection.AddSprite(zIndex, spriteName, new Vector2(i * stepSpacing + stepOffsetCoverage, 0f), stepWidth, Mathf.RoundToInt(rangeSegmentProgressCoverage * frameHeight), colorSegment, new Vector2(0f, 0f), 0f, UIBasicSprite.Type.Simple, this.spriteFlip);
                if (indexCoverageMin < 0) indexCoverageMin = zIndex;
            }
        }
    }

}
