/*
 * Replays a particle system to any requested time. It first bakes keyframed emission and transform
 * data into fixed-interval steps over a five-second span, then restarts the system and
 * re-simulates through those steps. Presimulate fills presimulatedSteps from the keyframe lists
 * and must run before Simulate, which reads the steps by index. Simulate moves the visual
 * transform from step to step so emission follows the baked path, and stores its intermediate
 * values in public fields for inspection. Gizmos can draw both the raw keyframes and the baked
 * steps.
 */
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade;

public class IntermittentWorldSpaceParticleReplayTest : MonoBehaviour
{
    /// <summary>
    /// Marks a point where emission switches. Keyframes are read in list order and are expected to
    /// be sorted by time.
    /// </summary>
    [System.Serializable]
    public class KeyframeActivation
    {
        public float time;
        public bool active;
    }
    
    [System.Serializable]
    public class KeyframeTransform
    {
        public float time;
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// One baked sample: its index, its time in seconds, its fraction of the five-second span, its
    /// emission state and its interpolated local pose.
    /// </summary>
    [System.Serializable]
    public struct PresimulatedStep
    {
        public int index; 
        public float time;
        public float interpolant;
        public bool emit;

        [Space(4f)]
        public Vector3 position;
        public Quaternion rotation;
    }

    public float sampleInterval = 0.125f;
    public bool drawKeyframes;
    public bool drawProcessedSteps;
    public bool steppedResimulation;
    public bool conservativeResimulation;
    public bool transformHolder;

    public Transform visual;
    public ParticleSystem system;

    public List<PresimulatedStep> presimulatedSteps = new List<PresimulatedStep>();
    public List<KeyframeActivation> keyframesActivation = new List<KeyframeActivation>();
    public List<KeyframeTransform> keyframesTransform = new List<KeyframeTransform>();

    public Vector3 positionFrom;
    public Vector3 positionTo;
    public Vector3 rotationFrom;
    public Vector3 rotationTo;

    public float timeTarget;
    public float timeLast;
    public float timeAfterSteps;
    public float timeRemainder;

    public int sampleStepLimitLast;
    public int sampleStepLimitFull;

    public float sampleInterpolantLast;

    public float presimulatedBasis;
    public int presimulatedIndexFrom;
    public int presimulatedIndexTo;
    public float presimulatedInterpolant;
    public PresimulatedStep presimulatedStepFrom;
    public PresimulatedStep presimulatedStepTo;

    private void Presimulate()
    {
        presimulatedSteps.Clear();

        // The span is fixed at five seconds. With an interval of 0.125 this gives 40 intervals,
        // plus one so both ends are included: 41 samples from 0 to 5 seconds.
        int sampleCount = Mathf.CeilToInt(5 / sampleInterval) + 1;
        int keyframeActivationCount = keyframesActivation.Count;
        int keyframeTransformCount = keyframesTransform.Count;

        // For each sample index, find the matching keyframe stretch
        // Next step is to interpolate the transform values and save them to a dedicated list

        for (int i = 0; i < sampleCount; i++)
        {
            var time = sampleInterval * i;
            var interpolant = time / 5;

            var stateEmit = false;
            // The last activation keyframe at or before the sample time wins. Before the first
            // one, emission stays off.
            for (int j = 0; j < keyframeActivationCount; j++)
            {
                var keyframeActivation = keyframesActivation[j];
                if (keyframeActivation.time > time)
                    break;

                stateEmit = keyframeActivation.active;
            }

            var position = Vector3.zero;
            var rotation = Quaternion.identity;
            var transformFound = false;
            // Finds the first keyframe at or after the sample time and blends from the keyframe
            // before it. A sample earlier than the first keyframe gives a negative fraction, which
            // Lerp clamps to the first pose.
            for (int j = 1; j < keyframeTransformCount; j++)
            {
                var keyframeTransform = keyframesTransform[j];

                if (keyframeTransform.time < time)
                    continue;

                var keyframeTransformPrev = keyframesTransform[j - 1];

                // The 0.01 floor prevents a division by zero when two keyframes share a time.
                var timeRangeTransform = Mathf.Max(0.01f, keyframeTransform.time - keyframeTransformPrev.time);
                var interpolantTransform = (time - keyframeTransformPrev.time) / timeRangeTransform;
                position = Vector3.Lerp(keyframeTransformPrev.position, keyframeTransform.position, interpolantTransform);
                rotation = keyframeTransformPrev.rotation != keyframeTransform.rotation ? Quaternion.Lerp(keyframeTransformPrev.rotation, keyframeTransform.rotation, interpolantTransform) : keyframeTransform.rotation;
                transformFound = true;
                break;
            }

            // After the last keyframe the final pose is held. This lookup needs at least one
            // transform keyframe to exist.
            if (!transformFound)
            {
                var keyframeTransform = keyframesTransform[keyframeTransformCount - 1];
                position = keyframeTransform.position;
                rotation = keyframeTransform.rotation;
            }

            presimulatedSteps.Add(new PresimulatedStep()
            {
                index = i,
                time = time,
                interpolant = interpolant,

                emit = stateEmit,
                position = position,
                rotation = rotation
            });
        }
    }

    private void Simulate()
    {
        // Nothing is recomputed while the requested time stays within 0.0001 of timeLast.
        if (Mathf.Abs(timeTarget - timeLast) < 0.0001f)
            return;

        if (system == null)
            return;

        var samplesPerSegment = Mathf.CeilToInt(5 / sampleInterval);

        // The base index is capped one below the last interval so the next index stays in range.
        // With interval 0.125 and timeTarget 2.3: 40 × 2.3 / 5 = 18.4, so steps 18 and 19 are used
        // with fraction (2.3 − 2.25) / 0.125 = 0.4.
        presimulatedBasis = Mathf.Min(samplesPerSegment - 1, (samplesPerSegment * timeTarget) / 5);
        presimulatedIndexFrom = Mathf.FloorToInt(presimulatedBasis);
        presimulatedIndexTo = presimulatedIndexFrom + 1;

        presimulatedStepFrom = presimulatedSteps[presimulatedIndexFrom];
        presimulatedStepTo = presimulatedSteps[presimulatedIndexTo];
        presimulatedInterpolant = Mathf.Clamp01((timeTarget - presimulatedStepFrom.time) / sampleInterval);

        var stepZero = presimulatedSteps[0];
        var system_emission = system.emission;

        visual.localPosition = stepZero.position;
        visual.localRotation = stepZero.rotation;
        system_emission.enabled = stepZero.emit;
        // Restarting the system at time zero makes step zero's pose and emission the starting
        // state.
        system.Simulate(0, true, true);

        // Steps 1 through the base index each advance one interval at that step's pose, so
        // simulated time reaches the base step's time: 2.25 seconds in the example.
        for (int i = 1; i < presimulatedIndexTo; i++)
        {
            var step = presimulatedSteps[i];
            visual.localPosition = step.position;
            visual.localRotation = step.rotation;
            system_emission.enabled = step.emit;
            system.Simulate(sampleInterval, true, false);
        }

        var stepPosition = Vector3.Lerp(presimulatedStepFrom.position, presimulatedStepTo.position, presimulatedInterpolant);
        var stepRotation = Quaternion.Lerp(presimulatedStepFrom.rotation, presimulatedStepTo.rotation, presimulatedInterpolant);
        visual.localPosition = stepPosition;
        visual.localRotation = stepRotation;

        // The leftover time is simulated at the blended pose. Past five seconds the cap makes it
        // longer than one interval, for example 1.125 at timeTarget 6, and the blend fraction
        // clamps to 1.
        timeRemainder = timeTarget - presimulatedStepFrom.time;
        system.Simulate(timeRemainder, true, false);
    }

    private void OnDrawGizmosSelected()
    {
        if (drawKeyframes)
        {
            var colorTransform = Color.HSVToRGB(0f, 0f, 0.5f);
            var colorMarkerUp = Color.HSVToRGB(0.1f, 1f, 1f);
            var colorMarkerFwd = Color.HSVToRGB(0.53f, 1f, 1f);

            // Drawing starts at the second keyframe, so every keyframe except the first gets
            // markers.
            for (int i = 1; i < keyframesTransform.Count; i++)
            {
                var keyframeTransform = keyframesTransform[i];
                var keyframeTransformPrev = keyframesTransform[i - 1];

                Gizmos.color = colorTransform;
                Gizmos.DrawLine(keyframeTransformPrev.position, keyframeTransform.position);

                Gizmos.color = colorMarkerUp;
                Gizmos.DrawLine(keyframeTransform.position, keyframeTransform.position + Vector3.up * 0.25f);

                Gizmos.color = colorMarkerFwd;
                Gizmos.DrawLine(keyframeTransform.position, keyframeTransform.position + keyframeTransform.rotation * Vector3.forward * 0.5f);
            }
        }

        if (drawProcessedSteps)
        {
            var colorTransform = Color.HSVToRGB(0f, 0f, 0.5f);
            var colorTransformActive = Color.HSVToRGB(0f, 1f, 1f);
            var colorOrientationActive = Color.HSVToRGB(0.45f, 1f, 1f);
            var colorTransformInactive = Color.HSVToRGB(0f, 0.25f, 0.75f);
            var colorOrientationInactive = Color.HSVToRGB(0.45f, 0.25f, 0.75f);

            for (int i = 1; i < presimulatedSteps.Count; i++)
            {
                var step = presimulatedSteps[i];
                var stepPrev = presimulatedSteps[i - 1];

                Gizmos.color = colorTransform;
                Gizmos.DrawLine(stepPrev.position, step.position);

                // Saturated colours mark steps with emission on, and pale colours mark steps with
                // it off.
                Gizmos.color = step.emit ? colorTransformActive : colorTransformInactive;
                Gizmos.DrawLine(step.position, step.position + Vector3.up * 0.25f);

                Gizmos.color = step.emit ? colorOrientationActive : colorOrientationInactive;
                Gizmos.DrawLine(step.position, step.position + step.rotation * Vector3.forward * 0.5f);
            }
        }
    }
}
