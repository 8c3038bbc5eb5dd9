using System.Collections.Generic;

using UnityEngine;
using Ara;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Mods;
using Sirenix.OdinInspector;

//Base data classes

public class ReplayKeyframe
{
    public float time;
}

public class ReplayKeyframeTransform : ReplayKeyframe
{
    public Vector3 position;
    public Quaternion rotation;
}

public class ReplayKeyframeActivation : ReplayKeyframe
{
    public bool active;
}

/// <summary>
/// Beams are the only assets with this keyframe. The same data can be stored in positions / rotations / hue / colors in a ReplayEntityAssetStandalone (used for VFX / Decals) but it doesn't have enough properties to animate a beam.
/// </summary>
public class ReplayKeyframeBeam : ReplayKeyframe
{
    public Vector3 position;
    public Quaternion rotation;
    /// <summary>
    /// x is the beam start, y the beam end and z the width, applied as Z scale.
    /// </summary>
    public Vector3 parameters;
}

//Entities; more concrete groupings of data

public class ReplayEntity
{
    public float timeStart;
    public float timeEnd;
}

public class ReplayEntityMeleeTrajectory : ReplayEntity
{
    public bool partUsed;

    public string shockwaveKey;
    public int unitCombatID;

    public Vector3 posStart;
    public Vector3 posEnd;
}

//Assets

public class ReplayEntityAsset : ReplayEntity
{
    public string assetKey;
    public DataBlockFloat01 assetHueOffset;
    public DataBlockColorInterpolated assetColorOverride;
    public int assetKeyHash;

    protected bool assetAssigned;
    protected AssetLinker assetInstance;

    public bool IsAssetAssigned()
    {
        return assetAssigned;
    }

    public virtual void AssignAsset(AssetLinker assetInstance)
    {
        this.assetInstance = assetInstance;
        // Passing null unassigns the entity. assetAssigned always mirrors whether an instance is
        // held.
        assetAssigned = assetInstance != null;

        if (assetAssigned)
        {
            assetInstance.SetupForReplay(this);
        }
    }

    public virtual void UnlinkAsset(bool exclusive)
    {
        if (assetInstance != null)
        {
            // Removes the instance's link back to this entity. The base class ignores exclusive.
            assetInstance.SetReplayTrackLink(null);
        }

        assetInstance = null;
        assetAssigned = false;
    }

    public AssetLinker GetAsset()
    {
        return assetInstance;
    }

    public virtual void ApplyTime(float timeRequested)
    {

    }
}

public class ReplayEntityAssetStandalone : ReplayEntityAsset
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;

    /// <summary>
    /// The transform is placed once here. ApplyTime only samples local time and never moves it.
    /// </summary>
    public override void AssignAsset(AssetLinker assetInstance)
    {
        base.AssignAsset(assetInstance);

        if (assetAssigned)
        {
            var assetTransform = assetInstance.transform;
            assetTransform.position = position;
            assetTransform.rotation = rotation;
            assetTransform.localScale = scale;
        } 
    }

    public override void ApplyTime(float timeRequested)
    {
        if (!assetAssigned)
            return;

        //We only have one position so no need to interpolate, just convert to local time for the systems etc.
        float timeLocal = timeRequested - timeStart;
        assetInstance.SampleForReplay(timeLocal);
    }
}

public class ReplayEntityAssetProjectile : ReplayEntityAsset
{
    public List<ReplayKeyframeTransform> keyframesTransform = new List<ReplayKeyframeTransform>();

    //Projectile-specific stuff

    public int id;
    public Vector3 scale;
    public float timeRecordedLast;

    public float trailStartTimeOffset;
    public bool trailStartSplineAware;
    public bool trailEndSplineAware;

    public List<ReplayKeyframeTrailPoint> keyframesTrail;

    // A set of trail points is likely to be queried every frame so setting this up to avoid a temporary list garbage issue

    static List<Ara.AraTrail.Point> trailPointsTemp = new List<Ara.AraTrail.Point>();

    public override void AssignAsset(AssetLinker assetInstance)
    {
        base.AssignAsset(assetInstance);

        if (assetAssigned)
        {
            var projectileTransform = assetInstance.transform;

            //Specific keyframe at time 0 is used if it exists
            var firstKeyframe = keyframesTransform.Count > 0 ? keyframesTransform[0] : null;

            projectileTransform.localScale = scale;

            // The tween is forced to its end before the first keyframe is applied, because the
            // tween can move the transform.
            if (assetInstance.fxTween != null)
            {
                //Force-set the tween to the last part
                assetInstance.fxTween.Animate(1f, true);
            }
    
            //We might've blanked it, so reapply the first record
            if (firstKeyframe != null)
            {
                // The pose is set before the trail is cleared, so the new points start from the
                // replay position and not from where the asset was before.
                projectileTransform.position = firstKeyframe.position;
                projectileTransform.rotation = firstKeyframe.rotation;
            }
            else
            {
                projectileTransform.position = Vector3.zero;
                projectileTransform.rotation = Quaternion.identity;
            }

            //We need the new set of points to start from scratch.
            if (assetInstance.trail != null)
                assetInstance.trail.Clear();
        }
    }

    public override void UnlinkAsset(bool exclusive)
    {
        // This must run before base.UnlinkAsset, which drops assetInstance. The trail is cleared
        // only when exclusive is set.
        if (assetAssigned && exclusive && assetInstance.trail != null)
            assetInstance.trail.Clear();

        base.UnlinkAsset(exclusive);
    }

    public override void ApplyTime(float timeRequested)
    {
        if (!assetAssigned)
            return;

        //Projectile position & rotation

        bool xformFound = false;

        var xformPosition = Vector3.zero; 
        var xformRotation = Quaternion.identity;

        int xformRecordCount = keyframesTransform.Count;

        // With fewer than two keyframes nothing is applied, not even the trail or SampleForReplay.
        if (xformRecordCount < 2)
            return;

        // Keyframes must be sorted by time; the first one at or after timeRequested ends the span.
        // Before the first keyframe the step is negative, and Lerp clamps it to 0, so the first
        // pose is held.
        for (int recordIndex = 1; recordIndex < xformRecordCount; recordIndex++)
        {
            var xformRecordNext = keyframesTransform[recordIndex];
            if (xformRecordNext.time < timeRequested)
                 continue;

            var xformRecordPrev = keyframesTransform[recordIndex - 1];

            // The 0.01 floor avoids dividing by zero when two keyframes share a time.
            float recordTransitionDuration = Mathf.Max(0.01f, xformRecordNext.time - xformRecordPrev.time);
            float xformRecordStep = (timeRequested - xformRecordPrev.time) / recordTransitionDuration;

            xformPosition = Vector3.Lerp(xformRecordPrev.position, xformRecordNext.position, xformRecordStep);
            xformRotation = Quaternion.Lerp(xformRecordPrev.rotation, xformRecordNext.rotation, xformRecordStep);

            xformFound = true;

            break;
        }

        if (!xformFound)
        {
            //Use the value from the end of the timeline if we didn't find a keyframe between which the value would lie
            var xformRecordPrev = keyframesTransform[xformRecordCount - 1];
            xformPosition = xformRecordPrev.position;
            xformRotation = xformRecordPrev.rotation;
        }

        Transform targetProjectileTransform = assetInstance.transform;
        targetProjectileTransform.position = xformPosition;
        targetProjectileTransform.rotation = xformRotation;

        //Trail

        if (keyframesTrail != null && keyframesTrail.Count > 0)
        {
            //Static (calculated once) values
            //All trail point life indicators follow end of trail, core value is just the remaining time

            float trailLifeOffset = timeEnd - timeRequested;

            //Trail properties
            var trail = assetInstance.trail;
            
            // trail is read without a null check, so any projectile that has trail keyframes needs
            // an asset with a trail.
            var perlinNoiseEnabled = trail.perlinNoise;
            var physicsEnabled = trail.enablePhysics;
            var physicsGravity = trail.gravity;

            //Transition points are required to let the renderer properly break up the spline sections
            bool splineAwareStart = trailStartSplineAware && trail.smoothness > 1;
            bool splineAwareEnd = trailEndSplineAware && trail.smoothness > 1;

            //Create trail points from active locations and other parameters

            int trailPointCount = keyframesTrail.Count;
            int indLast = trailPointCount - 1;

            // A point counts as started only once its recorded start is at or before this shifted
            // time.
            float timeVisibleStart = timeRequested + trailStartTimeOffset;

            // This list is static and shared by every projectile. It is cleared here before each
            // fill, so it only holds the points of the latest call.
            trailPointsTemp.Clear();

            for (int i = 0; i < trailPointCount; i++)
            {
                var kt = keyframesTrail[i];

                //Checking if this data on its own is relevant
                //Point timing data looks rather weird since we're targeting specific parts of the trail to respond to value changes for transformation / trimming window
                //First point start time needs to be the latest among all so that it doesn't render in starting point when smoothing is applied with spline awareness
                //  > Even if we offset it in the renderer, rendering position would be wrong until former true first point is reached
                //  > Moving its life value instead causes this start point to fall off from the desired position gradually with the invisible start point, so that's out
                //Last end time just needs to be any point from the start
                //  > Ending point needs to be at the trail root so that it has the same end position & rotation as the renderer object.
                //The life of points shouldn't change as they go, otherwise its position will swap before other points would catch up

                if (kt.timeStart > timeVisibleStart)
                {
                    //Let transition points before pass if #2 is to pass
                    if (!splineAwareStart)
                        continue;
                    
                    // Indices are clamped at the list start. At i = 0 both neighbours are the
                    // point itself, so it passes only if it is visible.
                    int i2 = Mathf.Max(i - 1, 0);
                    var kt2 = keyframesTrail[i2];

                    int i3 = Mathf.Max(i - 2, 0);
                    var kt3 = keyframesTrail[i3];

                    if (kt2.timeStart > timeVisibleStart && kt3.timeStart > timeVisibleStart)
                        continue;
                }

                // This mirrors the start check. An expired point is kept only when spline
                // awareness is on and one of the next two points is still alive.
                if (kt.timeEnd < timeRequested)
                {
                    //Let transition points after pass if #2 is to pass
                    if (!splineAwareEnd)
                        continue;

                    int i2 = Mathf.Min(i + 1, indLast);
                    var kt2 = keyframesTrail[i2];

                    int i3 = Mathf.Min(i + 2, indLast);
                    var kt3 = keyframesTrail[i3];

                    if (kt2.timeEnd < timeRequested && kt3.timeEnd < timeRequested)
                        continue;
                }

                // ptLife counts down to this point's recorded end. In the last 0.2 s of the
                // projectile, life blends toward the remaining trail time, which reaches 0 at
                // timeEnd. At 0.1 s remaining, the factor is 0.5, so life is halfway between 0.1
                // and ptLife.
                float ptLife = kt.timeEnd - timeRequested;

                //Try to live as long as the trail during the start (end of trail is the current position with a life of zero)
                float ptLifeClamped = Mathf.Lerp(trailLifeOffset, ptLife, Mathf.Clamp01(trailLifeOffset * 5f));

                //Actual sample time of the current position of the point
                //Worth noting, it's once again not the end, the starting position is used since it's the one that could be potentially recorded in off-frame locations
                float ptSampleTime = timeRequested - kt.timeStart;

                // ptSampleTime can be negative for transition points let through before they
                // start, which moves them backwards along their motion.
                var ptPosition = kt.position;
                var ptVelocity = kt.velocity;

                //Apply physics

                if (physicsEnabled)
                {
                    // Constant-acceleration motion over the point's age: velocity gains g*t, and
                    // position gains v*t + 0.5*g*t². With g = (0, -10, 0) and t = 0.5, the point
                    // drops 1.25 on top of v*0.5.
                    ptVelocity += physicsGravity * ptSampleTime;
                    ptPosition += physicsGravity * (0.5f * ptSampleTime * ptSampleTime);
                    ptPosition += kt.velocity * ptSampleTime;
                }

                //Apply noise

                if (perlinNoiseEnabled)
                {
                    ptPosition += kt.perlinDirection * (ptSampleTime);
                }

                var ptCreated = new AraTrail.Point
                {
                    life = ptLifeClamped,

                    position = ptPosition,
                    velocity = ptVelocity,
                    perlinDirection = kt.perlinDirection,

                    tangent = kt.tangent,
                    normal = kt.normal,
                    color = kt.color,
                    thickness = kt.thickness,
                    texcoord = kt.texcoord,
                    discontinuous = false,
                };

                trailPointsTemp.Add(ptCreated);
            }

            assetInstance.trail.SetPoints(trailPointsTemp, true);
        }

        //Sets keyframe logic on asset in relation to its own time
        float timeLocal = timeRequested - timeStart;
        assetInstance.SampleForReplay(timeLocal);
    }
}

public class ReplayEntityAssetBeam : ReplayEntityAsset
{
    public float timeRecordedLast;
    public List<ReplayKeyframeBeam> keyframes = new List<ReplayKeyframeBeam>();

    public override void AssignAsset(AssetLinker assetInstance)
    {
        base.AssignAsset(assetInstance);

        if (assetAssigned)
        {
            var projectileTransform = assetInstance.transform;

            //Specific keyframe at time 0 is used if it exists
            var firstKeyframe = keyframes.Count > 0 ? keyframes[0] : null;
    
            //We might've blanked it, so reapply the first record
            if (firstKeyframe != null)
            {
                projectileTransform.position = firstKeyframe.position;
                projectileTransform.rotation = firstKeyframe.rotation;
                projectileTransform.localScale = Vector3.one;

                if (assetInstance.fxHelperBeam != null)
                {
                    var f = firstKeyframe.parameters;
                    float start = f.x;
                    float end = f.y;
                    float width = f.z;
                    assetInstance.fxHelperBeam.SetAll(start, end);
                    // Width is applied as the Z scale only, so the other axes stay at 1.
                    assetInstance.fxHelperBeam.SetScale(new Vector3(1f, 1f, width));
                }
            }
            else
            {
                projectileTransform.position = Vector3.zero;
                projectileTransform.rotation = Quaternion.identity;
                projectileTransform.localScale = Vector3.one;

                if (assetInstance.fxHelperBeam != null)
                {
                    // Without keyframes the beam gets fixed defaults: start and end of 1, and unit
                    // scale.
                    assetInstance.fxHelperBeam.SetAll(1f, 1f);
                    assetInstance.fxHelperBeam.SetScale(Vector3.one);
                }
            }
        }
    }

    public override void ApplyTime(float timeRequested)
    {
        if (!assetAssigned)
            return;

        //Projectile position & rotation

        bool assetRecordFound = false;

        var assetPosition = Vector3.zero; 
        var assetRotation = Quaternion.identity;
        var assetParams = Vector3.one;

        int assetRecordCount = keyframes.Count;

        if (assetRecordCount < 2)
            return;

        // Same search as for projectiles. Parameters blend along with the pose: x is the start, y
        // is the end and z is the width.
        for (int recordIndex = 1; recordIndex < assetRecordCount; recordIndex++)
        {
            var assetRecordNext = keyframes[recordIndex];
            if (assetRecordNext.time < timeRequested)
                 continue;

            var assetRecordPrev = keyframes[recordIndex - 1];

            float recordTransitionDuration = Mathf.Max(0.01f, assetRecordNext.time - assetRecordPrev.time);
            float assetRecordStep = (timeRequested - assetRecordPrev.time) / recordTransitionDuration;

            assetPosition = Vector3.Lerp(assetRecordPrev.position, assetRecordNext.position, assetRecordStep);
            assetRotation = Quaternion.Lerp(assetRecordPrev.rotation, assetRecordNext.rotation, assetRecordStep);
            assetParams = Vector3.Lerp(assetRecordPrev.parameters, assetRecordNext.parameters, assetRecordStep);

            assetRecordFound = true;

            break;
        }

        if (!assetRecordFound)
        {
            //Use the value from the end of the timeline if we didn't find a keyframe between which the value would lie
            var xformRecordPrev = keyframes[assetRecordCount - 1];
            assetPosition = xformRecordPrev.position;
            assetRotation = xformRecordPrev.rotation;
            assetParams = xformRecordPrev.parameters;
        }

        var assetTransform = assetInstance.transform;
        assetTransform.position = assetPosition;
        assetTransform.rotation = assetRotation;

        var start = assetParams.x;

        float end = assetParams.y;

        float width = assetParams.z;

        // No null check here, unlike AssignAsset, so a beam with two or more keyframes needs
        // fxHelperBeam on its asset.
        assetInstance.fxHelperBeam.SetAll(start, end);
        assetInstance.fxHelperBeam.SetScale(new Vector3(1f, 1f, width));
    }
}

//Units

public class ReplayKeyframeUnitPose : ReplayKeyframe
{
    public bool syncLeftEquipment;
    public bool syncRightEquipment;
    public ReplayKeyframeUnitJoint[] joints;
}

public class ReplayKeyframeUnitState : ReplayKeyframe
{
    public float heat;
    public float partIntegrityCore;
    public float partIntegritySecondary;
    public float partIntegrityLeftOptional;
    public float partIntegrityRightOptional;
    public float partIntegrityLeftEquipment;
    public float partIntegrityRightEquipment;
}

public class ReplayKeyframeUnitSocketDestruction : ReplayKeyframe
{
    public string socket;
}

public class ReplayKeyframeUnitLight : ReplayKeyframe
{
    public string socket;
    public Transform firingTransform;
    public Color color;
    public float intensity;
    public float durationBuildup;
    public float durationStable;
    public float durationFade;
    public float positionOffset;
}

public class ReplayUnit
{

    #region Storage

    public float timeRecordedLast;

    public ReplayKeyframe keyframeReveal;
    public ReplayKeyframe keyframeHidden;
    public ReplayKeyframe keyFramePilotPod;

    public List<ReplayKeyframeTransform> keyframesTransform = new List<ReplayKeyframeTransform>();
    public List<ReplayKeyframeUnitState> keyframesStates = new List<ReplayKeyframeUnitState>();
    public List<ReplayKeyframeUnitPose> keyframesPoses = new List<ReplayKeyframeUnitPose>();
    public List<ReplayKeyframeUnitSocketDestruction> keyframesDestructions = new List<ReplayKeyframeUnitSocketDestruction>();
    public List<ReplayKeyframe> keyframesLightsReactions = new List<ReplayKeyframe>();
    public List<ReplayKeyframeUnitLight> keyframesLightsWeapons = new List<ReplayKeyframeUnitLight>();
    public List<ReplayKeyframe> keyframesEffectSliding = new List<ReplayKeyframe>();

    public Dictionary<int, ReplayAdvancedParticleBlock> advParticleSystems = new Dictionary<int, ReplayAdvancedParticleBlock>();
    public List<ReplayEntityMeleeTrajectory> entitiesMelee = new List<ReplayEntityMeleeTrajectory>();

    public bool visibleLast = true;
    public bool podIntactLast = true;

    #endregion

}

public class ReplayAdvancedParticlePresimulatedStep
{
    public int index;
    public float time;

    public float interpolant;
    public bool emit;

    [Space(4f)]
    public Vector3 position;
    public Quaternion rotation;
}

/// <summary>
/// Particle effect state is replayed by resimulating from stored steps, not by storing particles.
/// Presimulate must succeed before Simulate does anything.
/// </summary>
public class ReplayAdvancedParticleBlock
{

    #region Storage
    public float sampleInterval = 0.125f;
    public int index;

    public float timeRecordedLast;

    public Transform holder;
    public ParticleSystem systemRoot;
    public List<ParticleSystem> systemsFull = new List<ParticleSystem>();
    [HideInInspector] public List<ParticleSystem.EmissionModule> systemEmissionModules = new List<ParticleSystem.EmissionModule>();

    public bool activeLast;
    public bool presimulated = false;

    public List<ReplayKeyframeActivation> keyframesActivation = new List<ReplayKeyframeActivation>();
    public List<ReplayKeyframeTransform> keyframesTransform = new List<ReplayKeyframeTransform>();

    public List<ReplayAdvancedParticlePresimulatedStep> presimulatedSteps = new List<ReplayAdvancedParticlePresimulatedStep>();

    #endregion

    public void Clear()
    {
        keyframesActivation.Clear();
        keyframesTransform.Clear();
        presimulatedSteps.Clear();
    }

    public void Presimulate(float timeAfterRecording)
    {
        presimulated = false;
        presimulatedSteps.Clear();

        //Check availability of crucial variables

        if (sampleInterval < 0.01f)
        {
            Debug.LogWarning($"Can't presimulate advanced particle system replay {index}, sample interval is set too low");
            return;
        }

        if (holder == null || systemRoot == null)
        {
            Debug.LogWarning($"Skipping presimulation for advanced particle system replay {index}, transform or system reference is null");
            return;
        }

        if (systemEmissionModules.Count == 0)
        {
            Debug.LogWarning($"Skipping presimulation for advanced particle system replay {index}, list of system emission modules is empty");
            return;
        }

        int keyframeCountActivation = keyframesActivation.Count;
        int keyframeCountTransform = keyframesTransform.Count;
        // Simulate also hardcodes this 5, so the two must stay equal. With an interval of 0.125,
        // ceil(5 / 0.125) + 1 = 41 steps, the last one at exactly t = 5.
        float durationSimulation = 5f;

        if (keyframeCountTransform < 2)
        {
            Debug.LogWarning($"Can't presimulate advanced particle system replay {index}, too few transform keyframes available");
            return;
        }

        //Prepare keyframes for evaluation

        int sampleCount = Mathf.CeilToInt(durationSimulation / sampleInterval) + 1;
        // If no activation keyframe is active, the method returns with presimulated still false,
        // and Simulate then does nothing.
        bool emitPossible = false;

        for (int i = 0; i < keyframeCountActivation; i++)
        {
            // Keyframe times are rewritten in place, and from here on they are in presimulation
            // time. Only the last 5 s before timeAfterRecording are kept. With timeAfterRecording
            // 12, a keyframe at 9 becomes 2, and one at 6 clamps to 0.
            var kf = keyframesActivation[i];

            //Start the clock after our timing buffer, use remaining time for presimulation

            kf.time = Mathf.Clamp(kf.time - timeAfterRecording + durationSimulation, 0f, durationSimulation);

            if (kf.active)
                emitPossible = true;
        }

        for (int i = 0; i < keyframeCountTransform; i++)
        {
            var kf = keyframesTransform[i];
            kf.time = Mathf.Clamp(kf.time - timeAfterRecording + durationSimulation, 0f, durationSimulation);
        }

        //Force the start and endpoints of simulation

        if (keyframeCountActivation > 0)
            keyframesActivation[0].time = 0f;

        // First and last transform keyframes are pinned to 0 and 5, so every step from 0 to 5
        // falls between two keyframes instead of holding an endpoint.
        keyframesTransform[0].time = 0f;
        keyframesTransform[keyframeCountTransform - 1].time = durationSimulation;

        //Exit if out emission never gets turned on

        if (!emitPossible)
            return;

        //Create presimulated steps from around the duration

        for (int step = 0; step < sampleCount; step++)
        {
            float tSim = step * sampleInterval;
            float tSimNorm = tSim / durationSimulation;

            //Activation evaluation

            bool emitActive = false;
            // Activation keyframes must be sorted by time. The last one at or before tSim decides
            // emission, and before the first one emission stays off.
            for (int i = 0; i < keyframeCountActivation; i++)
            {
                var kf = keyframesActivation[i];

                if (kf.time > tSim)
                    break;

                emitActive = kf.active;
            }
            
            //Transform evaluation

            Vector3 xformPosition = Vector3.zero;
            Quaternion xformRotation = Quaternion.identity;

            bool xformKeyframeFound = false;

            for (int i = 1; i < keyframeCountTransform; i++)
            {
                var kfNext = keyframesTransform[i];
                if (kfNext.time < tSim)
                    continue;
                    
                var kfPrev = keyframesTransform[i - 1];

                float xformLerp = Mathf.Max(0.01f, kfNext.time - kfPrev.time);
                float xformLerpNorm = (tSim - kfPrev.time) / xformLerp;

                xformPosition = Vector3.Lerp(kfPrev.position, kfNext.position, xformLerpNorm);
                // Identical rotations are copied as they are instead of being blended.
                xformRotation = kfPrev.rotation != kfNext.rotation ? Quaternion.Lerp(kfPrev.rotation, kfNext.rotation, xformLerpNorm) : kfNext.rotation;
                
                xformKeyframeFound = true;

                break;
            }

            if (!xformKeyframeFound)
            {
                var kfLast = keyframesTransform[keyframeCountTransform - 1];
                xformPosition = kfLast.position;
                xformRotation = kfLast.rotation;
            }

            //Published presimulated step

            presimulatedSteps.Add(new ReplayAdvancedParticlePresimulatedStep()
            {
                index = step,
                time = tSim,
                interpolant = tSimNorm,

                emit = emitActive,
                position = xformPosition,
                rotation = xformRotation,
            });
        }

        // Simulate reads stepA and the step after it, so two steps is the minimum.
        if (presimulatedSteps.Count >= 2)
            presimulated = true;
    }

    public void Simulate(float timeTarget)
    {
        if (!presimulated)
            return;

        //Find two closest presimulated steps that the target time sits between

        int durationMax = Mathf.CeilToInt(5f / sampleInterval);
        // Expects timeTarget in presimulation time, 0 to 5. With a sampleInterval of 0.125 there
        // are 40 intervals, and a timeTarget of 1.3 gives 40 * 1.3 / 5 = 10.4, so stepA is 10 and
        // stepB is 11. The Min(durationMax - 1) cap keeps stepB within the 41 steps Presimulate
        // builds.
        int indA = Mathf.FloorToInt(Mathf.Min(durationMax - 1, durationMax * timeTarget / 5f));
        int indB = indA + 1;

        var stepA = presimulatedSteps[indA];
        var stepB = presimulatedSteps[indB];

        //Caching variables

        int emissionModuleCount = systemEmissionModules.Count;

        //Used first condition to create the effect from scratch

        var stepInitial = presimulatedSteps[0];
        holder.position = stepInitial.position;
        holder.rotation = stepInitial.rotation;

        for (int i = 0; i < emissionModuleCount; i++)
        {
            var emissionModule = systemEmissionModules[i];
            // Emission modules are Unity struct wrappers that write through to the particle
            // system, so setting the local copy is enough.
            if (emissionModule.enabled != stepInitial.emit)
                emissionModule.enabled = stepInitial.emit;
        }

        // Every call rebuilds the effect from nothing: it restarts at step 0 and replays every
        // step up to stepA. The cost grows with timeTarget, but the result does not depend on the
        // previous call.
        systemRoot.Simulate(0, true, true);

        //Create presimulated

        for (int s = 1; s < indB; s++)
        {
            // After this loop the system has advanced s = 1..indA intervals, so it sits at
            // stepA.time. In the example that is 10 * 0.125 = 1.25.
            var step = presimulatedSteps[s];

            holder.position = step.position;
            holder.rotation = step.rotation;

            for (int i = 0; i < emissionModuleCount; i++)
            {
                var emissionModule = systemEmissionModules[i];
                if (emissionModule.enabled != step.emit)
                    emissionModule.enabled = step.emit;
            }

            systemRoot.Simulate(sampleInterval, true, false);
        }

        //Calculate the last bit of interpolation offset

        float stepTimeOffsetNormalized = Mathf.Clamp01((timeTarget - stepA.time) / sampleInterval);

        Vector3 transformPosition = Vector3.Lerp(stepA.position, stepB.position, stepTimeOffsetNormalized);
        Quaternion transformRotation = Quaternion.Lerp(stepA.rotation, stepB.rotation, stepTimeOffsetNormalized);

        holder.position = transformPosition;
        holder.rotation = transformRotation;

        // This covers the rest of the way to the target, for example 1.3 - 1.25 = 0.05. The holder
        // is lerped to that point first, so new particles spawn between the two recorded poses.
        float effectMissingTime = timeTarget - stepA.time;
        systemRoot.Simulate(effectMissingTime, true, false);
    }

    public void OnExit()
    {
        //Reset emission state back to enable effect to emit particles
        //Have to simulate on enter because of this

        int emissionModuleCount = systemEmissionModules.Count;

        if (emissionModuleCount > 0)
        {
            for (int i = 0; i < emissionModuleCount; i++)
            {
                var emissionModule = systemEmissionModules[i];
                if (!emissionModule.enabled)
                    emissionModule.enabled = true;
            }
        }
    }
}

public class ReplayEntitySimulatedStructure : ReplayEntity
{
    public int index;
    public float timeRecordedLast;

    public Vector3 initialPosition;
    public HashSet<int> points;
    public List<ReplayKeyframeTransform> keyframesTransform = new List<ReplayKeyframeTransform>();
}

//Level state controlled during playback

public class ReplayLevelState
{
    public List<ReplaySnapshotLevelDamage> snapshotsDamageStart = new List<ReplaySnapshotLevelDamage>();
    public List<ReplaySnapshotLevelDamage> snapshotsDamageEnd = new List<ReplaySnapshotLevelDamage>();
    public List<ReplayKeyframeLevelDamage> keyframesDamage = new List<ReplayKeyframeLevelDamage>();
    public Dictionary<int, ReplayKeyframeLevelInteriorReveal> keyframesInteriorReveal = new Dictionary<int, ReplayKeyframeLevelInteriorReveal>();

    public List<ReplayEntitySimulatedStructure> simulatedStructures = new List<ReplayEntitySimulatedStructure>();
    public HashSet<int> modifiedPointIndexes = new HashSet<int>();
    public HashSet<int> modifiedSpotIndexes = new HashSet<int>();
    public List<int> modifiedSpotIndexesList = new List<int>(100);
}

//Modern UI keyframes

public class ReplayKeyframePopupText : ReplayKeyframe
{
    public int unitCombatID;
    public string animKey;
    public float value;
    public string format;
    public bool activated;
}

public class ReplayKeyframePopup : ReplayKeyframe
{
    public int unitCombatID;
    public Vector3 position;
    public string animKey;
    public bool anchored;
    public bool activated;
}

//Modern UI State controlled during playback

public class ReplayUIState
{
    public List<ReplayKeyframePopupText> keyframesPopupsText = new List<ReplayKeyframePopupText>();
    public List<ReplayKeyframePopup> keyframesPopups = new List<ReplayKeyframePopup>();
}
