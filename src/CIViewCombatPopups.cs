/*
 * Shows combat UI popups and floating damage numbers through a single instance that Awake stores
 * in a static field. AddPopup and AddDamageText are the static entry points. Each returns early
 * when no instance exists and drops calls that come too soon by real time: popups share one
 * interval, while damage text is timed separately per animation key. Each then works out a
 * position from the unit's center point, optionally records a replay event, and hands off to the
 * base class AddPopupBase or AddPopupText. UpdateAnimationsFromPresets copies the "default" text
 * animation onto each preset's definition, recolored and with the preset icon on the first
 * segment.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using UnityEngine;

public class CIViewCombatPopups : CIViewPopups
{
    /// <summary>
    /// Set in Awake; while it is null, AddPopup and AddDamageText do nothing.
    /// </summary>
    public static CIViewCombatPopups ins;

    /// <summary>
    /// When true, the combat entity is handed to the base popup calls (for AddPopup, only if
    /// anchored); when false they get null.
    /// </summary>
    public bool trackUnits = false;

    [Serializable]
    public class DamageAnimationPreset
    {
        [PhantomBrigade.Data.DataEditor.SpriteName(true,32)]
        public string icon;

        public Color color;

        public string key;
    }

    /// <summary>
    /// Applied by UpdateAnimationsFromPresets, matched by key against textAnimationsLookup.
    /// </summary>
    public List<DamageAnimationPreset> damageAnimationPresets;
    /// <summary>
    /// Keys TestDamageText picks from at random when no key is given.
    /// </summary>
    public static List<string> damageTypeKeys = new List<string> { "dmg_integrity", "dmg_barrier", "dmg_concussion", "dmg_heat", "dmg_stability" };

    /// <summary>
    /// True only when an instance exists and the application is playing.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }
    /// <summary>
    /// x is the largest horizontal start offset, on an alternating side; y is the half-range of the
    /// vertical jitter.
    /// </summary>
    public Vector2 damageOffset = new Vector2(32f, 16f);
    /// <summary>
    /// Minimum and maximum length of the animated drift vector.
    /// </summary>
    public Vector2 damageOffsetDistance = new Vector2(256f, 256f);
    /// <summary>
    /// Largest drift rotation away from straight up, in degrees, scaled by the same random value as
    /// the horizontal offset.
    /// </summary>
    public float damageOffsetAngle = 30f;
    /// <summary>
    /// Minimum seconds between accepted AddPopup calls, shared by all keys.
    /// </summary>
    public float intervalMin = 0.25f;
    public float intervalMinText = 0.1f;
    private double timeLast = 0d;
    /// <summary>
    /// Last accepted time per damage animation key, so different damage types do not throttle each
    /// other.
    /// </summary>
    private Dictionary<string, double> timeLastPerTextAnimation = new Dictionary<string, double>();
    /// <summary>
    /// Static, so the alternation is shared across all damage text calls.
    /// </summary>
    static bool offsetPositiveLast = false;
    static string textZero = "0";

    public static bool damageTextEnabled = true;

    /// <summary>
    /// The base setup runs first; a later awakening instance replaces the stored one.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    public static void AddPopup(string key, bool anchored, CombatEntity entityCombat = null, Vector3 position = new Vector3(), bool recordReplay = false)
    {
        if (ins == null)
        {
            return;
        }

        // With intervalMin 0.25 and the last popup accepted at 10.0, a call at 10.2 is dropped and
        // a call at 10.3 is accepted.
        double timeCurrent = Time.realtimeSinceStartupAsDouble;
        if (timeCurrent - ins.timeLast < ins.intervalMin)
        {
            return;
        }

        // If the popup is unanchored or has no entity, the caller's position is used unchanged.
        if (anchored && entityCombat != null)
        {
            position = entityCombat.GetCenterPoint();
        }

        CombatEntity entityCombatUsed = ins.trackUnits && anchored ? entityCombat : null;
        
        // Only accepted calls move the timestamp, so dropped calls do not extend the quiet window.
        ins.timeLast = timeCurrent;
        ins.AddPopupBase(key, anchored, position, null, entityCombatUsed);

        if (recordReplay)
        {
            CombatReplayHelper.OnUIPopup(position, key, anchored);
        }
    }

    public static void AddDamageText(CombatEntity unitCombat, string animKey, float value, string format, bool recordReplay = false)
    {
        if (!damageTextEnabled)
        {
            return;
        }

        // Zero and negative amounts never show, even when an instance exists.
        if (value <= 0f)
        {
            return;
        }

        if (ins == null || string.IsNullOrEmpty(animKey))
        {
            return;
        }

        double timeCurrent = Time.realtimeSinceStartupAsDouble;

        // The first use of a key has no entry yet, so it always passes.
        if (ins.timeLastPerTextAnimation.ContainsKey(animKey))
        {
            double timeLast = ins.timeLastPerTextAnimation[animKey];
            if (timeCurrent - timeLast < ins.intervalMinText)
            {
                return;
            }
        }

        var amount = ins.damageOffset;
        // The sign is read before the toggle flips, so successive calls alternate -1, +1, -1, and
        // so on.
        float sign = offsetPositiveLast ? 1f : -1f;
        offsetPositiveLast = !offsetPositiveLast;

        float valueNormalized = UnityEngine.Random.Range(0f, 1f);
        // With damageOffset (32, 16), a random value of 0.5 and sign -1, x is -16 and y is uniform
        // in [-16, 16].
        Vector2 offsetChaoticUnified = new Vector2(valueNormalized * amount.x * sign, UnityEngine.Random.Range(-amount.y, amount.y));

        // unitCombat is dereferenced here and below, so callers must pass a non-null unit.
        Vector3 offsetPosition = unitCombat.GetCenterPoint();

        // The toggle has already flipped, so the angle is negated exactly when sign was +1. A
        // rightward start offset therefore drifts up-right, a leftward one up-left. Example: with
        // 30 degrees and a random value of 0.5, the angle is ±15.
        float offsetAngle = ins.damageOffsetAngle * valueNormalized;
        if (!offsetPositiveLast) offsetAngle = -offsetAngle;
        // A unit direction scaled by a random length between the two damageOffsetDistance
        // components.
        Vector2 offsetChaoticAnimated = RotateVector2(Vector2.up, offsetAngle) * UnityEngine.Random.Range(ins.damageOffsetDistance.x, ins.damageOffsetDistance.y);

        if (recordReplay)
        {
            CombatReplayHelper.OnUIPopupText(unitCombat, animKey, value, format);
        }

        ins.timeLastPerTextAnimation[animKey] = timeCurrent;
        // The unit's id, the raw value and the format go to the base text popup together with both
        // computed offsets.
        ins.AddPopupText(null, animKey, true, offsetPosition, null, ins.trackUnits ? unitCombat : null, 0f, offsetChaoticUnified, offsetChaoticAnimated, unitCombat.id.id, value, format);
    }

    private static Vector2 RotateVector2(Vector2 vec, float angle)
    {
        // Only the direction of vec is used and the result always has length 1: up (0, 1) is 90
        // degrees, and adding 30 gives about (-0.5, 0.866).
        float angleRad = Mathf.Atan2(vec.y, vec.x) + angle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
    }

    /// <summary>
    /// Spawns damage text on a unit found by internal name, with a value drawn uniformly from
    /// range; a range that reaches zero or below can produce values that AddDamageText drops.
    /// </summary>
    private void TestDamageText(string nameInternal, string format, Vector2 range, string animKey)
    {
        // Fetch entity
        CombatEntity entityCombat = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(nameInternal));
        if (entityCombat == null) { return; }

        // Pick random key if not specified
        string animKeyUsed = string.IsNullOrEmpty(animKey) ? UtilityCollections.GetRandomEntry(damageTypeKeys) : animKey;

        // Generate new random value
        float valueUsed = UnityEngine.Random.Range(range.x, range.y);

        // Add popup
        AddDamageText(entityCombat, animKeyUsed, valueUsed, format, false);
    }

    /// <summary>
    /// The projected center is passed with a null entity, so AddPopup keeps this position rather
    /// than replacing it with the unit's center point.
    /// </summary>
    private void TestPopup(string nameInternal, string key)
    {
        // Fetch entity
        CombatEntity entityCombat = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(nameInternal));
        if (entityCombat == null) { return; }

        // Get its center
        Vector3 center = entityCombat.GetCenterPointProjected();

        // Add popup
        AddPopup(key, true, null, center);
    }

    private void UpdateAnimationsFromPresets()
    {
        // Rebuilds the lookup first so the copy reads the current definitions.
        RefreshDefinitionsLookup();

        // Without a "default" text animation, no preset is changed.
        if (!textAnimationsLookup.TryGetValue("default", out PopupDefinition defaultDefinition)) { return; }
        foreach (DamageAnimationPreset preset in damageAnimationPresets)
        {
            // Presets with an empty key, or a key that has no definition, are skipped.
            if (string.IsNullOrEmpty(preset.key) || !textAnimationsLookup.ContainsKey(preset.key)) { continue; }

            PopupDefinition definitionUsed = textAnimationsLookup[preset.key];

            definitionUsed.timeTotal = defaultDefinition.timeTotal;
            definitionUsed.timeCurveUsed = defaultDefinition.timeCurveUsed;
            definitionUsed.timeCurve = defaultDefinition.timeCurve;
            definitionUsed.positionRounded = defaultDefinition.positionRounded;
            definitionUsed.positionAnimation = defaultDefinition.positionAnimation;
            definitionUsed.positionCurveUsed = defaultDefinition.positionCurveUsed;
            definitionUsed.positionCurve = defaultDefinition.positionCurve;
            definitionUsed.position = defaultDefinition.position;
            definitionUsed.positionTo = defaultDefinition.positionTo;
            definitionUsed.rotationAnimation = defaultDefinition.rotationAnimation;
            definitionUsed.rotationCurveUsed = defaultDefinition.rotationCurveUsed;
            definitionUsed.rotationCurve = defaultDefinition.rotationCurve;
            definitionUsed.rotation = defaultDefinition.rotation;
            definitionUsed.rotationTo = defaultDefinition.rotationTo;
            definitionUsed.sizeAnimation = defaultDefinition.sizeAnimation;
            definitionUsed.sizeCurveUsed = defaultDefinition.sizeCurveUsed;
            definitionUsed.sizeCurve = defaultDefinition.sizeCurve;
            definitionUsed.size = defaultDefinition.size;
            definitionUsed.sizeTo = defaultDefinition.sizeTo;
            definitionUsed.colorAnimation = defaultDefinition.colorAnimation;
            definitionUsed.colorGradientUsed = defaultDefinition.colorGradientUsed;
            // The gradient is built from the default's through GradientUtility with the preset
            // color; color fades from the preset color at full alpha to zero alpha.
            definitionUsed.colorGradient = PhantomBrigade.Data.GradientUtility.GetCopyWithColor(defaultDefinition.colorGradient, preset.color, true);
            definitionUsed.color = UtilityColor.WithAlpha(preset.color, 1f);
            definitionUsed.colorTo = UtilityColor.WithAlpha(preset.color, 0f);

            // Walks the default's segments; indices that the target lacks are skipped, and any
            // extra target segments are left untouched.
            for (int s = 0; s < defaultDefinition.segments.Count; s++)
            {
                if (!UtilityMath.IsValidIndex(s, definitionUsed.segments)) { continue; }

                PopupNestedSegment segmentReference = defaultDefinition.segments[s];
                PopupNestedSegment segmentUsed = definitionUsed.segments[s];

                // Only the first segment takes the preset icon; the others keep the default's
                // sprite.
                segmentUsed.sprite = s == 0 ? preset.icon : segmentReference.sprite;

                segmentUsed.pivot = segmentReference.pivot;
                segmentUsed.type = segmentReference.type;
                segmentUsed.flip = segmentReference.flip;
                segmentUsed.fillDirection = segmentReference.fillDirection;
                segmentUsed.fillInvert = segmentReference.fillInvert;

                segmentUsed.timeRemap = segmentReference.timeRemap;
                segmentUsed.timeCurveUsed = segmentReference.timeCurveUsed;
                segmentUsed.timeCurve = segmentReference.timeCurve;

                segmentUsed.positionAnimation = segmentReference.positionAnimation;
                segmentUsed.positionCurveUsed = segmentReference.positionCurveUsed;
                segmentUsed.positionCurve = segmentReference.positionCurve;
                segmentUsed.position = segmentReference.position;
                segmentUsed.positionTo = segmentReference.positionTo;

                segmentUsed.rotationAnimation = segmentReference.rotationAnimation;
                segmentUsed.rotationCurveUsed = segmentReference.rotationCurveUsed;
                segmentUsed.rotationCurve = segmentReference.rotationCurve;
                segmentUsed.rotation = segmentReference.rotation;
                segmentUsed.rotationTo = segmentReference.rotationTo;

                segmentUsed.sizeAnimation = segmentReference.sizeAnimation;
                segmentUsed.sizeCurveUsed = segmentReference.sizeCurveUsed;
                segmentUsed.sizeCurve = segmentReference.sizeCurve;
                segmentUsed.size = segmentReference.size;
                segmentUsed.sizeTo = segmentReference.sizeTo;

                segmentUsed.colorAnimation = segmentReference.colorAnimation;
                segmentUsed.colorGradientUsed = segmentReference.colorGradientUsed;

                // The gradient goes through GradientUtility.GetCopy, while the other segment
                // fields are assigned directly.
                segmentUsed.colorGradient = GradientUtility.GetCopy(segmentReference.colorGradient);
                segmentUsed.color = segmentReference.color;
                segmentUsed.colorTo = segmentReference.colorTo;

                segmentUsed.fillAnimation = segmentReference.fillAnimation;
                segmentUsed.fillCurveUsed = segmentReference.fillCurveUsed;
                segmentUsed.fillCurve = segmentReference.fillCurve;
                segmentUsed.fill = segmentReference.fill;
                segmentUsed.fillTo = segmentReference.fillTo;
            }
        }
    }
}
