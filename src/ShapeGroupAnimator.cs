/*
 * Loops a normalized time through a fixed duration each frame and uses it to drive a list of
 * discs. Update adds unscaled frame time, wraps past the duration and stores the result in
 * timeNormalized. AnimateAtTime samples the fill and scale curves at that time plus per-group
 * offsets, then hands both values to every linked disc. Each disc blends these values into its
 * radius and start angle through its own influence and offset weights. TestTime re-applies the
 * stored time only while the component is disabled or the application is not playing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Shapes;

public class ShapeGroupAnimator : MonoBehaviour
{
    [Serializable]
    public class LinkedShape
    {
        public float influenceFill = 1;
        public float influenceScale = 1;
        public float offsetFill;
        public float offsetScale;

        public virtual void Animate(float fillValue, float scaleValue)
        {
        }
    }

    [Serializable]
    public class LinkedDisc : LinkedShape
    {
        public float radius = 32;
        public Disc disc;

        public override void Animate(float fillValue, float scaleValue)
        {
            // Influence 1 uses the curve fully: radius 32 and scaleValue 0.5 give 16, plus 32 ×
            // offsetScale. Influence 0 keeps 32.
            disc.Radius = Mathf.Lerp(radius, radius * scaleValue, influenceScale) + (radius * offsetScale);
            // The angle is built in degrees, then converted to radians: fillValue 0.25 at
            // influence 1 gives -90, and offsetFill 0.1 makes it -126.
            disc.AngRadiansStart = (Mathf.Deg2Rad * (Mathf.Lerp(-360, -360 * fillValue, influenceFill) - (360 * offsetFill)));
        }
    }

    public AnimationCurve curveFill;
    public AnimationCurve curveScale;
    public float offsetFill;
    public float offsetScale;

    [Min(0.01f)]
    public float duration;

    [NonSerialized]
    float timeNormalized;

    public List<LinkedDisc> discs;

    void Update()
    {
        // Guards the later division by duration, since a zero duration would yield NaN or
        // infinity.
        if (UtilityMath.RoughlyEqual(duration, 0))
            return;

        // Rebuilds seconds from the stored fraction, so changing duration keeps the same relative
        // phase.
        float time = timeNormalized * duration;
        time = time + Time.unscaledDeltaTime;

        // Wraps by subtracting one duration. With duration 2, time 2.1 becomes 0.1.
        if (time > duration)
            time = time - duration;

        timeNormalized = time / duration;
        AnimateAtTime(timeNormalized);
    }

    void TestTime()
    {
        if (enabled == false || Application.isPlaying == false)
            AnimateAtTime(timeNormalized);
    }

    public void AnimateAtTime(float time)
    {
        if (discs == null || curveFill == null || curveScale == null)
            return;

        // Offsets shift the sample point but are clamped rather than wrapped: time 0.9 with offset
        // 0.2 samples the curve at 1.
        float fillValue = curveFill.Evaluate(Mathf.Clamp01(time + offsetFill));
        float scaleValue = curveScale.Evaluate(Mathf.Clamp01(time + offsetScale));

        foreach (LinkedDisc linkedDisc in discs)
        {
            linkedDisc.Animate(fillValue, scaleValue);
        }
    }
}
