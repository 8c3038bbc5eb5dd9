/*
 * Drives a two- or three-segment leg with analytic IK, running in the editor as well as in play
 * mode. Each Update, when update is set, Evaluate first moves locatorTarget. The target stays
 * planted at the last contact point until locatorTargetRest moves more than distanceLimit away,
 * then it either snaps to the rest point or animates a step along two curves. Evaluate then yaws
 * jointYawRoot toward that target and solves the pitch joints with the law of cosines, using the
 * current distances between joints as segment lengths. OnDrawGizmos draws the chain, the contact
 * point and the step radius from the same fields.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimationIKTest : MonoBehaviour
{
    public bool update = false;
    public bool updateTarget = false;
    /// <summary>
    /// When set, jointPitchLow must also be assigned, and after the two-segment solve it is aimed
    /// straight at the target.
    /// </summary>
    public bool tripleMode = false;
    public Transform jointYawRoot = null;
    public Transform jointPitchRoot = null;
    public Transform jointPitchMid = null;
    public Transform jointPitchLow = null;
    public Transform locatorTip = null;
    public Transform locatorTarget = null;
    public Transform locatorTargetRest = null;

    public float distanceLimit = 10f;

    public bool stepAnimated = false;
    public float stepDuration = 1f;
    public float stepElevation = 10f;
    public AnimationCurve stepCurveElevation = null;
    public AnimationCurve stepCurveTranslation = null;
    /// <summary>
    /// Step state that exists only at runtime; NonSerialized keeps Unity from saving these fields
    /// with the component.
    /// </summary>
    [System.NonSerialized] public bool stepInProgress = false;
    [System.NonSerialized] public double timeLastContact = -1;
    [System.NonSerialized] public double timeLastLiftoff = -1;
    [System.NonSerialized] public Vector3 posWorldContactLast  = Vector3.zero;
    [System.NonSerialized] public Vector3 posWorldLiftoffLast  = Vector3.zero;

    /// <summary>
    /// Starts false on every new instance, so the first Evaluate plants the contact point at the
    /// rest locator before anything else runs.
    /// </summary>
    [System.NonSerialized] bool initialized = false;

    void Update()
    {
        if(update)
        {
            Evaluate();
        }
    }

    /// <summary>
    /// Gizmo drawing, reset and evaluation all check this first: every shared transform must be
    /// assigned, plus jointPitchLow in triple mode, or those methods return without touching
    /// anything.
    /// </summary>
    bool AreTransformsPresent()
    {
        bool present = jointYawRoot != null &&
            jointPitchRoot != null &&
            jointPitchMid != null &&
            locatorTip != null && 
            locatorTarget != null && 
            locatorTargetRest != null;
        if(tripleMode)
        {
            present = present && jointPitchLow != null;
        }
        return present;
    }

    public void OnDrawGizmos()
    {
        if(!update)
        {
            return;
        }
        if(!AreTransformsPresent())
        {
            return;
        }
        Gizmos.color = Color.white;
        Gizmos.DrawCube(locatorTarget.position,Vector3.one * 0.25f);
        Gizmos.color = Color.Lerp(Color.white,Color.HSVToRGB(0.50f,1f,1f),0.25f);
        Gizmos.DrawCube(locatorTip.position,Vector3.one * 0.25f);
        Gizmos.color = Color.Lerp(Color.white,Color.HSVToRGB(0.40f,1f,1f),0.50f);
        Gizmos.DrawCube(jointPitchMid.position,Vector3.one * 0.25f);
        Gizmos.color = Color.Lerp(Color.white,Color.HSVToRGB(0.25f,1f,1f),0.75f);
        Gizmos.DrawCube(jointPitchRoot.position,Vector3.one * 0.25f);
        Gizmos.color = Color.gray;
        if(tripleMode)
        {
            Gizmos.DrawLine(locatorTarget.position,jointPitchRoot.position);
            Gizmos.DrawLine(locatorTarget.position,jointPitchMid.position);
            Gizmos.DrawLine(locatorTarget.position,jointPitchLow.position);
            Gizmos.DrawLine(jointPitchRoot.position,jointPitchMid.position);
            Gizmos.DrawLine(jointPitchMid.position,jointPitchLow.position);
        }
        else
        {
            Gizmos.DrawLine(locatorTarget.position,jointPitchRoot.position);
            Gizmos.DrawLine(locatorTarget.position,jointPitchMid.position);
            Gizmos.DrawLine(jointPitchRoot.position,jointPitchMid.position);
        }
        Gizmos.color = Color.Lerp(Color.white,Color.HSVToRGB(0.10f,1f,1f),0.75f);
        Gizmos.DrawCube(posWorldContactLast,Vector3.one * 0.25f);
        Gizmos.DrawLine(posWorldContactLast,posWorldContactLast + Vector3.up);
        Gizmos.color = Color.gray;
        // Eight spokes 45 degrees apart, each distanceLimit long, mark how far the rest locator
        // may drift from the contact point before a step is taken.
        for(int i = 0; i < 8; i++)
        {
            Gizmos.DrawLine(posWorldContactLast,posWorldContactLast + Quaternion.Euler(0,i * 45,0) * (Vector3.forward * distanceLimit));
        }
    }

    /// <summary>
    /// Plants the target at the rest locator and marks the component initialized, exactly like the
    /// first-run branch of Evaluate, so that branch will not run again afterward.
    /// </summary>
    void ResetToRest()
    {
        if(!update)
        {
            return;
        }
        if(!AreTransformsPresent())
        {
            return;
        }
        initialized = true;
        posWorldContactLast = locatorTargetRest.position;
        locatorTarget.position = posWorldContactLast;
    }

    public void Evaluate()
    {
        if(!update)
        {
            return;
        }
        if(!AreTransformsPresent())
        {
            return;
        }
        if(!initialized)
        {
            initialized = true;
            posWorldContactLast = locatorTargetRest.position;
            locatorTarget.position = posWorldContactLast;
        }
        if(updateTarget)
        {
            // The rest locator is where the foot wants to be and posWorldContactLast is where it
            // is planted; the gap between the two decides whether to step.
            Vector3 target = locatorTargetRest.position;
            float diffDist = Vector3.Distance(target,posWorldContactLast);
            if(!stepAnimated)
            {
                // Without animation the foot teleports: once the gap exceeds distanceLimit, the
                // contact jumps to the rest point, and liftoff and contact share one timestamp.
                if(diffDist > distanceLimit)
                {
                    posWorldLiftoffLast = posWorldContactLast;
                    posWorldContactLast = target;
                    timeLastContact = timeLastLiftoff = Time.realtimeSinceStartupAsDouble;
                    locatorTarget.position = posWorldContactLast;
                }
                else
                {
                    locatorTarget.position = posWorldContactLast;
                }
            }
            else
            {
                if(diffDist > distanceLimit)
                {
                    // Liftoff is recorded only on the first frame of a step, so later frames keep
                    // measuring time and interpolating from that same origin.
                    if(!stepInProgress)
                    {
                        posWorldLiftoffLast = posWorldContactLast;
                        timeLastLiftoff = Time.realtimeSinceStartupAsDouble;
                        stepInProgress = true;
                    }
                    Vector3 vecTargetLiftoff = target - posWorldLiftoffLast;
                    float diffSpan = vecTargetLiftoff.magnitude;
                    // Normalized step progress, with stepDuration floored at 0.01 s to avoid
                    // dividing by zero. For example, with stepDuration 0.5 and 0.25 s since
                    // liftoff, stepTime is 0.5.
                    float stepTime = (float)(Time.realtimeSinceStartupAsDouble - timeLastLiftoff) / Mathf.Max(0.01f,stepDuration);
                    if(stepTime < 1.00f)
                    {
                        stepTime = Mathf.Max(0,stepTime);
                        // The translation curve sets how far the foot has moved along the line
                        // from liftoff to the rest point, and the elevation curve, scaled by
                        // stepElevation, lifts it straight up. The goal is read again each frame,
                        // so the step follows a moving rest point.
                        float elevation = stepCurveElevation.Evaluate(stepTime);
                        float translation = stepCurveTranslation.Evaluate(stepTime);
                        Vector3 step = Vector3.Lerp(posWorldLiftoffLast,target,translation);
                        step += Vector3.up * (stepElevation * elevation);
                        locatorTarget.position = step;
                    }
                    else
                    {
                        // At progress 1 or beyond, the foot lands on the current rest point, which
                        // becomes the new contact. Clearing the flag lets the next over-limit gap
                        // start a fresh liftoff.
                        posWorldContactLast = target;
                        timeLastContact = Time.realtimeSinceStartupAsDouble;
                        locatorTarget.position = posWorldContactLast;
                        stepInProgress = false;
                    }
                }
                else
                {
                    locatorTarget.position = posWorldContactLast;
                }
            }
        }
        Vector3 posYawRoot = jointYawRoot.position;
        Vector3 posPitchMidAbsolute = jointPitchMid.position;
        Vector3 posLocatorTip = locatorTip.position;
        Vector3 posLocatorTarget = locatorTarget.position;
        Vector3 vectorTargetFromRoot = posLocatorTarget - posYawRoot;
        Vector3 normalTargetFromRoot = vectorTargetFromRoot.normalized;
        Vector3 normalTargetFromYawRoot = UtilityVector3.FlattenAndNormalize(normalTargetFromRoot);
        float spanTarget = vectorTargetFromRoot.magnitude;
        Quaternion rotationToTargetAccountingUpright = Quaternion.LookRotation(normalTargetFromRoot,Vector3.up);
        // rotationYawToTarget keeps only the X Euler part of the full look rotation and is used as
        // the root pitch in two-segment mode. jointYawRoot instead receives the look rotation
        // built from the flattened direction.
        Quaternion rotationYawToTarget = Quaternion.Euler(rotationToTargetAccountingUpright.eulerAngles.x,0f,0f);
        Quaternion rotationYawToTargetPlanar = Quaternion.LookRotation(normalTargetFromYawRoot,Vector3.up);
        jointYawRoot.rotation = rotationYawToTargetPlanar;

        // Segment lengths come from the live joint positions on every call rather than being
        // stored. A runs from the yaw root to the mid joint, B from the mid joint to the tip, and
        // C is the span from the yaw root to the target.
        float a = Vector3.Distance(posYawRoot,posPitchMidAbsolute);
        float b = Vector3.Distance(posPitchMidAbsolute,posLocatorTip);
        float A = a;
        float B = b;
        float C = spanTarget;
        if(tripleMode)
        {
            // Law of cosines: angleA is the angle at the root between the span and the upper
            // segment, and angleC is the angle at the mid joint between the two segments. With A =
            // B = C = 1, both are 60 degrees, so the root pitches -60 and the mid joint bends 180
            // - 60 = 120 degrees about X.
            float angleA = Mathf.Acos((C*C + A*A - B*B) / (2*C*A)) * Mathf.Rad2Deg;
            float angleC = Mathf.Acos((A*A + B*B - C*C) / (2*A*B)) * Mathf.Rad2Deg;
            // When the target is beyond reach, the cosine falls outside [-1, 1] and Acos returns
            // NaN; the pitch joints then keep the rotation they already had.
            if(!float.IsNaN(angleC))
            {
                Quaternion jointPitchRootRotation = Quaternion.AngleAxis(-angleA,Vector3.right);
                jointPitchRoot.localRotation = jointPitchRootRotation;
                Quaternion jointMidRotation = Quaternion.AngleAxis(180-angleC,Vector3.right);
                jointPitchMid.localRotation = jointMidRotation;
            }
            // This runs after the root and mid rotations are set, so jointPitchLow's position
            // already reflects this frame's solve before it is aimed at the target.
            Vector3 posYawRootPitchLow = jointPitchLow.position;
            Vector3 vectorTargetFromPatchLow = posLocatorTarget - posYawRootPitchLow;
            Quaternion rotationPitchLowToTargetAccountingUpright = Quaternion.LookRotation(vectorTargetFromPatchLow.normalized);
            jointPitchLow.rotation = rotationPitchLowToTargetAccountingUpright;
        }
        else
        {
            float angleForYawA = Mathf.Acos((C*C + A*A - B*B) / (2*C*A)) * Mathf.Rad2Deg;
            float angleForYawC = Mathf.Acos((A*A + B*B - C*C) / (2*A*B)) * Mathf.Rad2Deg;
            if(!float.IsNaN(angleForYawC))
            {
                Quaternion jointPitchRootRotation = Quaternion.AngleAxis(-angleForYawA,Vector3.right);
                // Unlike triple mode, the root pitch is composed with the target's pitch, so the
                // triangle is laid out relative to the line toward the target.
                jointPitchRoot.localRotation = rotationYawToTarget * jointPitchRootRotation;
                Quaternion jointMidRotation = Quaternion.AngleAxis(180-angleForYawC,Vector3.right);
                jointPitchMid.localRotation = jointMidRotation;
            }
        }
    }
}
