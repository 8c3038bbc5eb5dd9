/*
 * Schedules and plays out scripted combat strikes, each built from a DataContainerCombatStrike
 * blueprint into a job with an optional pooled animated visual, one-shot timed functions and
 * projectile firings whose positions are precomputed at scheduling time. AddStrike builds a job
 * and registers it in the job list and, when given an action ID, in a lookup that the remove,
 * reschedule and refresh calls use. UpdateAnimations is driven with the simulation time. It shows
 * and samples each job's visual, runs timed functions as the normalized clip time passes them, and
 * turns each due firing into a projectile entity through ProcessFiring. TryClearingCompletedJobs,
 * TryClearingJobs, RemoveStrikeFromAction and OnCombatEnd take jobs out and return their visuals
 * to the per-prefab pools. Every static entry point goes through the instance stored in ins and
 * does nothing until Awake has set it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;

public class CombatStrikeHelper : MonoBehaviour
{
    /// <summary>
    /// Awake overwrites this, so the static methods act on whichever instance woke last.
    /// </summary>
    public static CombatStrikeHelper ins;

    /// <summary>
    /// Blueprint key used by the parameterless AddStrike. The full AddStrike overwrites it with the
    /// key of every strike it schedules, and SelectNextFallback steps it through the loaded strike
    /// blueprints.
    /// </summary>
    public string fallbackBlueprint = string.Empty;

    /// <summary>
    /// Start position used by the parameterless AddStrike and drawn by OnDrawGizmosSelected;
    /// UpdateStrikeOrigin replaces it.
    /// </summary>
    public Vector3 fallbackStartPosition = new Vector3(150f, -19.5f, 150f);
    /// <summary>
    /// Euler angles of the fallback facing. UpdateStrikeDirection changes only the y component, and
    /// GetStrikeDirection turns these angles into a forward vector.
    /// </summary>
    public Vector3 fallbackStartRotation = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// When set, the parameterless AddStrike casts a ray straight down from 100 units above the
    /// fallback position, reaching 400 units, and starts the strike at the hit point. With no hit,
    /// the stored position is used unchanged.
    /// </summary>
    public bool fallbackStartPositionGround;

    /// <summary>
    /// Keyed by the linker prefab's Unity instance ID, so each prefab gets its own pool.
    /// StrikeJobVisualInstance.id carries the same key so ReturnVisual can find the pool again.
    /// </summary>
    private Dictionary<int, StrikeJobVisualPool> visualPools = new Dictionary<int, StrikeJobVisualPool>();
    /// <summary>
    /// Instances handed out by RequestVisual and not yet returned; in this file its count only
    /// feeds the pool log lines.
    /// </summary>
    private List<StrikeJobVisualInstance> visualsInUse = new List<StrikeJobVisualInstance>();

    /// <summary>
    /// All scheduled jobs, whether or not they are tied to an action. Jobs with a valid action ID
    /// are also stored in jobsByActionID. Each removal path in this file drops a job from both
    /// collections.
    /// </summary>
    private List<StrikeJob> jobs = new List<StrikeJob>();
    private Dictionary<int, StrikeJob> jobsByActionID = new Dictionary<int, StrikeJob>();

    private bool showVisuals;
    /// <summary>
    /// Written by UpdateAnimations on every call, before the empty-list check.
    /// </summary>
    private float simulationTimeLast;
    /// <summary>
    /// One part entity per part preset key. AddStrike creates the entity on first use, and every
    /// firing of every job naming that preset shares it. OnCombatEnd marks the entities destroyed
    /// and empties the map.
    /// </summary>
    private Dictionary<string, EquipmentEntity> partEntities = new Dictionary<string, EquipmentEntity>();

    /// <summary>
    /// Buffer returned by GetPlannedStrikes. Callers receive this same list, which the next call
    /// clears and refills.
    /// </summary>
    private List<StrikeJob> jobsPlanned = new List<StrikeJob>();

    /// <summary>
    /// Registers the singleton and resets the caches. It also clears the children of this transform
    /// through UtilityGameObjects, which is where RequestVisual parents the visual holders.
    /// </summary>
    private void Awake()
    {
        ins = this;
        partEntities.Clear();
        visualPools.Clear();
        UtilityGameObjects.ClearChildren(transform, false);
    }

    /// <summary>
    /// Static forwarder for callers without a reference to the component.
    /// </summary>
    public static void UpdateAnimationsExternal(float simulationTime)
    {
        if (ins == null)
            return;

        ins.UpdateAnimations(simulationTime);
    }

    /// <summary>
    /// Collects jobs whose start time is still ahead of the current combat simulation time. The
    /// loop runs from the end of the job list, so the result comes out in reverse scheduling order.
    /// A job starting exactly now is excluded, since the check is timeNow &gt;= startTime.
    /// </summary>
    public List<StrikeJob> GetPlannedStrikes()
    {
        jobsPlanned.Clear();
        float timeNow = Contexts.sharedInstance.combat.simulationTime.f;
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            StrikeJob job = jobs[i];
            if (timeNow >= job.startTime)
                continue;

            jobsPlanned.Add(job);
        }

        return jobsPlanned;
    }

    /// <summary>
    /// Removes jobs that have both started and finished. A job is finished once its firings list is
    /// null or empty and, if it has a visual, the simulation time has also reached startTime plus
    /// the clip length. For example, with a start of 4 and a clip of 2.5, the job stays until time
    /// 6.5 even if every firing was spawned earlier. Jobs are visited from the end so RemoveAt does
    /// not shift the indices still to be visited.
    /// </summary>
    public void TryClearingCompletedJobs(float simulationTime)
    {
        if (!Application.isPlaying)
            return;
        if (jobs == null || jobs.Count == 0)
            return;

        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            StrikeJob job = jobs[i];
            // A job that has not started yet is always kept, whatever its firing state.
            if (simulationTime < job.startTime)
            {
                Debug.Log($"Retaining strike job {i}: simulation time {simulationTime:0.##} lower than start time {job.startTime:0.##}");
                continue;
            }

            // A job counts as completed once no firings are left and, if it has a visual, its
            // clip has ended as well.
            bool completed = job.firings == null || job.firings.Count == 0;
            if (!completed && !job.visualUsed)
            {
                Debug.Log($"Retaining strike job {i}: firings not completed yet");
            }
    
            if (job.visualUsed)
            {
                float jobTimeEnd = job.startTime + job.visualClip.length;
                completed = completed && simulationTime >= jobTimeEnd;

                if (!completed)
                {
                    Debug.Log($"Retaining strike job {i}: simulation time {simulationTime:0.##} lower than end time {jobTimeEnd:0.##}");
                }
            }
    
            if (completed)
            { 
                // A finished visual job hides its holder and stops the linker before the instance
                // goes back to the pool, so a reused instance starts out hidden.
                if (job.visualUsed)
                {
                    job.visualInstance.visualHolder.SetActive(false);
                    job.visualInstance.visualLinker.Stop(false);
                    ReturnVisual(job.visualInstance);

                    Debug.Log($"Returning visual {job.visualInstance.id} ({job.visualInstance.visualLinker.name}) to strike pool");
                }
    
                jobs.RemoveAt(i);
    
                // Jobs scheduled without an action ID were never added to the lookup, so only
                // valid IDs are checked there.
                if (job.actionID != IDUtility.invalidID)
                {
                    if (jobsByActionID.ContainsKey(job.actionID))
                    {
                        jobsByActionID.Remove(job.actionID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every job regardless of time and returns the visuals to their pools. Unlike
    /// OnCombatEnd, it keeps the part entities and the pools themselves.
    /// </summary>
    public void TryClearingJobs()
    {
        if (!Application.isPlaying)
            return;
        if (jobs == null || jobs.Count == 0)
            return;

        Debug.LogWarning($"Removing {jobs.Count} strike jobs");
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            StrikeJob job = jobs[i];
            if (job.visualUsed)
            {
                job.visualInstance.visualHolder.SetActive(false);
                job.visualInstance.visualLinker.Stop(false);
                ReturnVisual(job.visualInstance);
            }

            jobs.RemoveAt(i);

            if (job.actionID != IDUtility.invalidID)
            {
                if (jobsByActionID.ContainsKey(job.actionID))
                {
                    jobsByActionID.Remove(job.actionID);
                }
            }
        }
    }

    /// <summary>
    /// Per-update driver. A job is active while the simulation time lies between startTime and
    /// startTime plus duration, both ends included; with a start of 5 and a duration of 3 it is
    /// active from 5 through 8. The holder is shown or hidden, and the linker played or stopped,
    /// only when that state flips. While a job is active, its clip is sampled at the job-relative
    /// time, the visual's velocity is tracked, timed functions fire and due projectiles spawn.
    /// During an action replay, play/stop calls and firings are skipped, but the clip is still
    /// sampled.
    /// </summary>
    public void UpdateAnimations(float simulationTime)
    {
        if (!Application.isPlaying)
            return;

        simulationTimeLast = simulationTime;

        if (jobs == null || jobs.Count == 0)
            return;

        // Read once per call. This flag gates both the linker playback and the projectile spawning
        // below.
        bool actionReplayActive = CombatReplayHelper.activeLast;
        int jobCount = jobs.Count;
        for (int i = jobCount - 1; i >= 0; i--)
        {
            StrikeJob job = jobs[i];

            float startTime = job.startTime;
            float endTime = startTime + job.duration;
            bool isActionActive = simulationTime >= startTime && simulationTime <= endTime;
            // activeLast starts false on a new job, so the first update inside the window switches
            // the visual on, and the first update after it switches it off.
            if (isActionActive != job.activeLast)
            {
                job.activeLast = isActionActive;

                if (job.visualUsed)
                {
                    job.visualInstance.visualHolder.gameObject.SetActive(isActionActive);
                    if (!actionReplayActive)
                    {
                        if (isActionActive)
                            job.visualInstance.visualLinker.Play(false);
                        else
                            job.visualInstance.visualLinker.Stop(false);
                    }
                }
            }

            if (isActionActive)
            {
                if (job.visualUsed)
                {
                    // Time since the job started, clamped to the clip length, so sampling past the
                    // end holds the last frame.
                    float timeRelative = simulationTime - job.startTime;

                    float jobVisualAnimationLength = job.visualClip.length;
                    float animationTime = Mathf.Clamp(timeRelative, 0, jobVisualAnimationLength);
                    job.visualClip.SampleAnimation(job.visualInstance.visualLinker.gameObject, animationTime);

                    // Velocity is the linker's world displacement since the previous active
                    // update, divided by the simulation time elapsed; moving 3 units over 0.5
                    // seconds gives 6 units per second. When the time has not advanced, the
                    // previous velocity is kept. ProcessFiring reads this value for firings that
                    // inherit it.
                    Vector3 visualPositionLast = job.visualPositionLast;
                    Vector3 visualPositionNow = job.visualInstance.visualLinker.transform.position;
                    job.visualPositionLast = visualPositionNow;

                    // The divisor has a floor of 0.1. For a clip length of 2 and an animation time
                    // of 0.5, the normalized value is 0.25.
                    float timeNormalizedNow = Mathf.Clamp01(animationTime / Mathf.Max(0.1f, jobVisualAnimationLength));
                    float timeDelta = simulationTime - job.timeLast;
                    job.timeLast = simulationTime;
                    job.timeNormalizedLast = timeNormalizedNow;
                    if (timeDelta > 0f)
                    {
                        job.visualVelocityLast = (visualPositionNow - visualPositionLast) / timeDelta;
                    }

                    // Entries are checked in list order, and every entry whose trigger time has
                    // been passed runs in the same update. Each entry is marked completed before
                    // its source runs, and nothing here resets the flag, so moving time backwards
                    // does not run it again.
                    if (job.visualUsed && job.functionsTimed != null)
                    {
                        for (int j = 0, jCount = job.functionsTimed.Count; j < jCount; j++)
                        {
                            var funcTimed = job.functionsTimed[j];
                            if (funcTimed == null || funcTimed.completed)
                                continue;

                            if (timeNormalizedNow < funcTimed.timeNormalized)
                                continue;

                            funcTimed.completed = true;
                            if (funcTimed.source != null)
                                funcTimed.source.Run(job);
                        }
                    }
                }

                // A firing is due once the time since the job's start reaches its startTimeLocal.
                // It is spawned and then removed, so it runs only once, and the emptied list is
                // what TryClearingCompletedJobs treats as completion. Iterating backwards keeps
                // RemoveAt from skipping entries.
                if (!actionReplayActive && job.firings != null)
                {
                    for (int j = job.firings.Count - 1; j >= 0; j--)
                    {
                        StrikeFiring firing = job.firings[j];
                        var firingStartTimeLocal = simulationTime - job.startTime;
                        if (firingStartTimeLocal < firing.startTimeLocal)
                            continue;

                        ProcessFiring(job, firing, simulationTime);
                        job.firings.RemoveAt(j);
                    }
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 position = fallbackStartPosition;
        Quaternion rotation = Quaternion.Euler(fallbackStartRotation);
        Vector3 direction = rotation * Vector3.forward;

        Debug.DrawLine(position, position + Vector3.up * 6f, Color.white);
        Debug.DrawLine(position, position + direction * 6f, Color.cyan);
    }

    public static void UpdateStrikeOrigin(Vector3 position)
    {
        if (ins == null)
            return;

        ins.fallbackStartPosition = position;
    }

    /// <summary>
    /// Returns Vector3.forward when no instance exists; otherwise returns the forward vector
    /// rotated by the fallback Euler angles.
    /// </summary>
    public static Vector3 GetStrikeDirection()
    {
        if (ins == null)
            return Vector3.forward;

        Quaternion rotation = Quaternion.Euler(ins.fallbackStartRotation);
        Vector3 direction = rotation * Vector3.forward;
        return direction;
    }

    /// <summary>
    /// Turns the fallback yaw by 15 degrees per call and wraps it into -180 to 180. A yaw of 170
    /// turned forward becomes 185 and wraps to -175; a yaw of -170 turned back becomes -185 and
    /// wraps to 175. Pitch and roll are kept.
    /// </summary>
    public static void UpdateStrikeDirection(bool forward)
    {
        if (ins == null)
            return;

        Vector3 euler = ins.fallbackStartRotation;
        float angle = euler.y + (forward ? +15f : -15f);
        if (angle > 180f) { angle -= 360f; }
        if (angle < -180f) { angle += 360f; }
        ins.fallbackStartRotation = new Vector3(euler.x, angle, euler.z);
    }

    /// <summary>
    /// Steps through the strike blueprint keys in dictionary enumeration order. If the current key
    /// is not found, idCurrent stays -1 and the increment selects index 0. From the last index it
    /// wraps to 0; with three keys and the current one at index 2, index 0 is chosen.
    /// </summary>
    public static void SelectNextFallback()
    {
        if (ins == null)
            return;

        var keys = DataMultiLinker<DataContainerCombatStrike>.data.Keys.ToList();
        int idCurrent = -1;
        string keyCurrent = ins.fallbackBlueprint;
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i] == keyCurrent)
            {
                idCurrent = i;
                break;
            }
        }

        idCurrent += 1;
        if (idCurrent >= keys.Count) { idCurrent = 0; }
        ins.fallbackBlueprint = keys[idCurrent];
        Debug.Log($"Selected new fallback blueprint for strikes ({idCurrent}): {ins.fallbackBlueprint}");
    }

    /// <summary>
    /// Drops the job linked to an action and returns its visual to the pool. Firings not yet
    /// spawned are discarded with the job. An unknown ID only logs a warning.
    /// </summary>
    public static void RemoveStrikeFromAction(int actionID)
    {
        if (ins == null)
            return;
        if (actionID == IDUtility.invalidID)
            return;
        if (!ins.jobsByActionID.ContainsKey(actionID))
        {
            Debug.LogWarning($"Can't find job linked to action ID {actionID}, nothing can be removed");
            return;
        }

        Debug.Log($"Removed strike job attached to action ID {actionID}");

        StrikeJob job = ins.jobsByActionID[actionID];
        ins.jobsByActionID.Remove(actionID);
        if (job.visualUsed)
        {
            job.visualInstance.visualHolder.SetActive(false);
            job.visualInstance.visualLinker.Stop(false);
            ins.ReturnVisual(job.visualInstance);
        }
        ins.jobs.Remove(job);
    }

    /// <summary>
    /// Only startTime changes; firingStartTime and firingEndTime are left as they are. Firing times
    /// and the activity window in UpdateAnimations are measured from startTime, so they follow the
    /// new start.
    /// </summary>
    public static void RescheduleStrikeFromAction(int actionID, float startTime)
    {
        if (ins == null)
            return;
        if (actionID == IDUtility.invalidID)
            return;
        if (!ins.jobsByActionID.ContainsKey(actionID))
        {
            Debug.LogWarning($"Can't reschedule job linked to action ID {actionID}, no job registered for that ID");
            return;
        }
        Debug.Log($"Rescheduled strike job attached to action ID {actionID} to start time {startTime}");
        ins.jobsByActionID[actionID].startTime = startTime;
    }

    /// <summary>
    /// Moves an action's strike to a new origin and facing. The holder receives the blueprint's
    /// local offsets again, as in AddStrike. Each remaining firing's positions are taken relative
    /// to the old origin, rotated by the change in facing, and placed at the new origin; a target
    /// 10 units ahead of the old origin stays 10 units ahead along the new direction. The new
    /// origin and direction are stored so the next refresh is measured from them. A job without a
    /// visual returns before anything changes.
    /// </summary>
    public static void RefreshStrikeTransformFromAction(int actionID, Vector3 startPosition, Vector3 startDirection)
    {
        if (ins == null)
            return;

        if (actionID == IDUtility.invalidID)
            return;

        if (!ins.jobsByActionID.ContainsKey(actionID))
        {
            Debug.LogWarning($"Can't reschedule job linked to action ID {actionID}, no job registered for that ID");
            return;
        }
        Debug.Log($"Updating transform of the strike job attached to action ID {actionID} to position {startPosition} and direction {startDirection}");

        StrikeJob job = ins.jobsByActionID[actionID];
        if (!job.visualUsed || job.visualInstance == null)
            return;

        DataContainerCombatStrike blueprint = DataMultiLinker<DataContainerCombatStrike>.GetEntry(job.blueprintKey);
        if (blueprint == null)
            return;

        // The direction goes through the same FlattenAndNormalize step as in AddStrike, so the new
        // facing and the stored directionOrigin are treated alike when their rotations are
        // compared.
        startDirection = startDirection.FlattenAndNormalize();
        Quaternion startRotation = Quaternion.LookRotation(startDirection);
        var visualHolder = job.visualInstance.visualHolder;
        visualHolder.transform.rotation = startRotation * Quaternion.Euler(blueprint.visual.startRotationLocal);
        visualHolder.transform.position = startPosition + startRotation * blueprint.visual.startPositionLocal;

        // rotationDelta turns the old facing into the new one. With the old facing along +Z and
        // the new one along +X, it is a 90 degree yaw.
        Quaternion rotationDelta = startRotation * Quaternion.Inverse(Quaternion.LookRotation(job.directionOrigin));
        if (job.firings != null)
        {
            foreach (StrikeFiring firing in job.firings)
            {
                // positionStart is left alone for transform-driven firings, where AddStrike set it
                // to zero because the start comes from the visual's transform.
                if (!firing.transformStartUsed)
                    firing.positionStart = startPosition + rotationDelta * (firing.positionStart - job.positionOrigin);
                firing.positionTarget = startPosition + rotationDelta * (firing.positionTarget - job.positionOrigin);
                firing.positionStartPredicted = startPosition + rotationDelta * (firing.positionStartPredicted - job.positionOrigin);
                firing.positionHitPredicted = startPosition + rotationDelta * (firing.positionHitPredicted - job.positionOrigin);
                firing.directionStartPredicted = rotationDelta * firing.directionStartPredicted;
            }
        }
        job.positionOrigin = startPosition;
        job.directionOrigin = startDirection;
    }

    /// <summary>
    /// Entry point for action-driven strikes. It resolves the blueprint by key and refuses an
    /// invalid or already-used action ID before the full AddStrike runs. A blueprint key that
    /// resolves to null returns without a log.
    /// </summary>
    public static void AddStrikeFromAction(string blueprintKey, int actionID, float startTime, Vector3 position, Vector3 direction)
    {
        var blueprint = DataMultiLinker<DataContainerCombatStrike>.GetEntry(blueprintKey);
        if (blueprint == null)
            return;

        if (ins == null)
            return;

        if (actionID == IDUtility.invalidID)
            return;

        if (ins.jobsByActionID.ContainsKey(actionID))
        {
            Debug.LogWarning($"Can't add job linked to action ID {actionID}, this ID is already taken");
            return;
        }

        AddStrike(blueprint, position, direction, startTime, actionID);
    }

    public static void AddStrike()
    {
        if (ins == null)
            return;

        var blueprint = DataMultiLinker<DataContainerCombatStrike>.GetEntry(ins.fallbackBlueprint);
        AddStrike(blueprint);
    }

    /// <summary>
    /// Starts a strike at the fallback position and facing, snapped to the ground when that option
    /// is set. The start time is the current simulation time while simulating, and the prediction
    /// time otherwise.
    /// </summary>
    public static void AddStrike(DataContainerCombatStrike blueprint)
    {
        if (ins == null)
            return;

        Vector3 position = ins.fallbackStartPosition;
        if (ins.fallbackStartPositionGround && Physics.Raycast(new Ray(position + Vector3.up * 100f, Vector3.down), out RaycastHit hit, 400f))
        {
            position = hit.point;
        }
        Quaternion rotation = Quaternion.Euler(ins.fallbackStartRotation);
        Vector3 direction = rotation * Vector3.forward;

        CombatContext combat = Contexts.sharedInstance.combat;
        float simulationTime = combat.Simulating ? combat.simulationTime.f : combat.predictionTime.f;
        AddStrike(blueprint, position, direction, simulationTime);
    }

    /// <summary>
    /// Builds and registers one job. The checks run in this order: instance, blueprint, job count,
    /// visual references and clip length, pooled visual, then action ID. The method then places the
    /// visual, expands timed functions, and turns each firing block into individual firings with
    /// world positions and predicted hits. Finally it computes the duration and converts the firing
    /// window to absolute time. The job goes into the list, and into the lookup when the action ID
    /// is valid.
    /// </summary>
    public static void AddStrike(DataContainerCombatStrike blueprint, Vector3 startPosition, Vector3 startDirection, float startTime, int actionID = IDUtility.invalidID, int targetUnitCombatID = IDUtility.invalidID)
    {
        if (ins == null)
            return;

        if (blueprint == null)
            return;

        // Because this is set here, SelectNextFallback and the parameterless AddStrike continue
        // from the most recently scheduled blueprint, including blueprints scheduled from actions.
        ins.fallbackBlueprint = blueprint.key;

        int jobCountMax = 10;
        if (ins.jobs.Count > jobCountMax)
        {
            Debug.LogWarning($"Combat strike blueprint {blueprint.key} can't be scheduled, job pool maxed out");
            return;
        }

        var dataVisual = blueprint.visual;
        bool hasVisual = dataVisual != null;
        StrikeJobVisualInstance visualInstance = null;

        if (hasVisual)
        {
            if (dataVisual.linker == null || dataVisual.linker.resource == null ||
                dataVisual.animation == null || dataVisual.animation.resource == null)
            {
                Debug.LogWarning($"Combat strike blueprint {blueprint.key} can't be scheduled, it declares a visual but lacks linker and/or clip references");
                return;
            }

            // Durations, clip sampling and the normalized time in UpdateAnimations are all derived
            // from the clip length.
            if (dataVisual.animation.resource.length <= 0f)
            {
                Debug.LogWarning($"Combat strike blueprint {blueprint.key} can't be scheduled, animation clip has length of 0");
                return;
            }

            visualInstance = ins.RequestVisual(dataVisual.linker.resource);
            if (visualInstance == null)
            {
                Debug.LogWarning($"Combat strike blueprint {blueprint.key} can't be scheduled, pool didn't return a visual instance");
                return;
            }
        }

        if (actionID != IDUtility.invalidID && ins.jobsByActionID.ContainsKey(actionID))
        {
            Debug.LogWarning($"Combat strike blueprint {blueprint.key} can't be scheduled, there is an existing job for action ID {actionID}");
            return;
        }

        // Blueprint offsets for the visual and for each firing are local to this rotation. An
        // offset of (0, 0, 10) therefore lands 10 units ahead of startPosition along the start
        // direction.
        startDirection = startDirection.FlattenAndNormalize();
        Quaternion startRotation = Quaternion.LookRotation(startDirection);

        StrikeJob job = new StrikeJob();
        job.blueprintKey = blueprint.key;
        job.actionID = actionID;
        job.startTime = startTime;
        // Starting values for the min/max scan over firings: any real firing time lowers 1000 and
        // raises 0. Without firings both values stay as set, and the Min further down brings the
        // start down to 0.
        job.firingStartTime = 1000f;
        job.firingEndTime = 0f;

        job.visualUsed = false;
        if (hasVisual)
        {
            var visualHolder = visualInstance.visualHolder;
            visualHolder.transform.rotation = startRotation * Quaternion.Euler(blueprint.visual.startRotationLocal);
            visualHolder.transform.position = startPosition + startRotation * blueprint.visual.startPositionLocal;
            Debug.Log
            (
                $"Combat strike {blueprint.key} places visual {visualInstance.visualLinker.name} | Start position (world): {startPosition} | Start position with offset (world): {visualHolder.transform.position} | Offset: {blueprint.visual.startPositionLocal}"
            );
            // The linker sits at zero local transform under the holder, so the clip animates it
            // relative to the holder's placed pose.
            UtilityTransform.SetLocalTransformationToZero(visualInstance.visualLinker.transform);

            job.visualUsed = true;
            job.visualClip = dataVisual.animation.resource;
            job.visualInstance = visualInstance;
            job.visualVelocityLast = Vector3.zero;
            job.visualPositionLast = Vector3.zero;

            if (dataVisual.functionsTimed != null && dataVisual.functionsTimed.Count > 0)
            {
                // Each timed function becomes one or more one-shot entries, each with its own
                // normalized trigger time clamped to 0..1.
                job.functionsTimed = new List<DataBlockStrikeFunctionTimedProcessed>();

                foreach (var funTimed in dataVisual.functionsTimed)
                {
                    if (funTimed == null)
                        continue;

                    float funTimeNormalized = Mathf.Clamp01(funTimed.timeNormalized);

                    if (funTimed.repeat == null)
                    {
                        job.functionsTimed.Add(new DataBlockStrikeFunctionTimedProcessed()
                        {
                            completed = false,
                            timeNormalized = funTimeNormalized,
                            source = funTimed
                        });
                    }
                    else
                    {
                        // Repeats are clamped to 1..100 and spread evenly from the base time to
                        // timeNormalizedEnd, both ends included. The end is clamped between the
                        // larger of the base time and 0.01, and 1. With a base of 0.2, an end of
                        // 0.8 and a count of 3, the span is 0.6 and the triggers fall at 0.2, 0.5
                        // and 0.8. With a count of 1, only 0.2 is added.
                        int count = Mathf.Clamp(funTimed.repeat.count, 1, 100);
                        float timeNormalizedMax = Mathf.Clamp(funTimed.repeat.timeNormalizedEnd, Mathf.Max(funTimeNormalized, 0.01f), 1f) - funTimeNormalized;

                        for (int i = 0; i < count; i++)
                        {
                            float funTimeNormalizedOffset = funTimeNormalized + (count > 1 ? i / (float)(count - 1) * timeNormalizedMax : 0f);
                            job.functionsTimed.Add(new DataBlockStrikeFunctionTimedProcessed()
                            {
                                completed = false,
                                timeNormalized = funTimeNormalizedOffset,
                                source = funTimed
                            });
                        }
                    }
                }
            }
        }

        if (blueprint.firings != null && blueprint.firings.Count > 0)
        {
            job.firings = new List<StrikeFiring>();

            foreach (var dataFiring in blueprint.firings)
            {
                if (dataFiring == null)
                    continue;

                // Per-block state: transformFound records whether any key linked, transformID
                // cycles through the linked transforms, and the shared scratch list is cleared for
                // each block.
                bool transformFound = false;
                int transformID = 0;
                firingTransformsTemp.Clear();

                if (dataFiring.transforms != null && dataFiring.transforms.Count > 0)
                {
                    // Transform keys resolve only against a visual's linker. Without a visual the
                    // keys are ignored, and firings use the blueprint positions.
                    if (job.visualUsed)
                    {
                        Debug.Log($"Combat strike blueprint {blueprint.key} is using firing transforms and defines a visual, attempting to link to transforms...");

                        foreach (string tKey in dataFiring.transforms)
                        {
                            if (string.IsNullOrEmpty(tKey))
                            {
                                Debug.Log($"Combat strike blueprint {blueprint.key} is using firing null or empty transform key, skipping");
                                continue;
                            }

                            Transform tLink = null;
                            if (job.visualInstance.visualLinker.firingTransforms.ContainsKey(tKey))
                            {
                                tLink = job.visualInstance.visualLinker.firingTransforms[tKey];
                            }

                            if (tLink == null)
                            {
                                Debug.Log($"Combat strike blueprint {blueprint.key} is using unrecognized firing transform key {tKey}, skipping");
                                continue;
                            }

                            Debug.Log($"Combat strike blueprint {blueprint.key} is using firing transform key {tKey}: successfully linked");

                            firingTransformsTemp.Add(tLink);
                            transformFound = true;
                        }
                    }
                }

                // The part preset key is also the cache key in partEntities, so every firing block
                // that names the same preset reuses one entity.
                string partEntityType = dataFiring.partPresetKey;
                var partPreset = DataMultiLinker<DataContainerPartPreset>.GetEntry(dataFiring.partPresetKey, false);
                if (partPreset == null)
                {
                    Debug.LogWarning($"Combat strike blueprint {blueprint.key} points to part preset {dataFiring.partPresetKey} which couldn't be found, skipping the firing block");
                    continue;
                }

                EquipmentEntity partEntity = null;
                if (!ins.partEntities.ContainsKey(partEntityType))
                {
                    partEntity = UnitUtilities.CreatePartEntityFromPreset(partPreset, 1f, 1f, 1, 1);
                    if (partEntity == null)
                    {
                        Debug.LogWarning($"Combat strike blueprint {blueprint.key} points to part preset {dataFiring.partPresetKey} which couldn't be instantiated, skipping the firing block");
                        continue;
                    }
                    else
                    {
                        ins.partEntities.Add(partEntityType, partEntity);
                        Debug.Log($"Combat strike blueprint {blueprint.key} points to part preset {dataFiring.partPresetKey}, instantiated new entity {partEntity.ToLog()} as that type wasn't created previously");
                    }
                }
                else
                {
                    partEntity = ins.partEntities[partEntityType];
                    Debug.Log($"Combat strike blueprint {blueprint.key} points to part preset {dataFiring.partPresetKey}, using existing entity {partEntity.ToLog()}");
                }

                // A block is usable only if its part has a primary activation subsystem whose
                // blueprint carries processed projectile data; otherwise it is skipped. If every
                // block is skipped, the job keeps an empty firings list.
                var subsystem = partEntity.hasPrimaryActivationSubsystem ? partEntity.primaryActivationSubsystem.equipmentID.GetEquipmentEntity() : null;
                var bp = subsystem?.dataLinkSubsystem.data;
                var projectileData = bp != null ? bp.projectileProcessed : null;
                if (projectileData == null)
                {
                    Debug.Log
                    (
                        $"Combat strike blueprint {blueprint.key} points to part preset {dataFiring.partPresetKey} " +
                        $"| Instantiated part has no primary subsystem or no activation or projectile data block in its blueprint, skipping the firing block " +
                        $"| Part: {partEntity.ToLog()} " +
                        $"| Activation subsystem: {subsystem.ToLog()} " +
                        $"| BP: {bp.ToStringNullCheck()} " +
                        $"| Projectile data: {projectileData.ToStringNullCheck()}"
                    );
                    continue;
                }

                // Repeat i shifts the time, start and target linearly. With a time of 1, a
                // timeOffset of 0.5 and 3 repeats, the local start times are 1, 1.5 and 2, and the
                // i-th target is moved by i times the rotated targetPositionOffset. A repeat count
                // of zero or less adds no firings.
                for (int i = 0; i < dataFiring.repeats; i++)
                {
                    StrikeFiring firingNew = new StrikeFiring();
                    job.firings.Add(firingNew);

                    firingNew.part = partEntity;
                    firingNew.travelTimeExpected = dataFiring.timeTravel;
                    firingNew.startTimeLocal = dataFiring.time + dataFiring.timeOffset * i;
                    firingNew.positionStart = startPosition + startRotation * dataFiring.startPosition + startRotation * dataFiring.startPositionOffset * i;
                    firingNew.positionTarget = startPosition + startRotation * dataFiring.targetPosition + startRotation * dataFiring.targetPositionOffset * i;

                    // Tracks the earliest and latest local firing times across all blocks of the
                    // job.
                    if (job.firingStartTime > firingNew.startTimeLocal)
                        job.firingStartTime = firingNew.startTimeLocal;
                    if (job.firingEndTime < firingNew.startTimeLocal)
                        job.firingEndTime = firingNew.startTimeLocal;

                    // Start and target are shifted by the same horizontal vector. Because the
                    // unit-circle sample is normalized, its length is positionDeviation, and the
                    // firing line is moved sideways rather than tilted.
                    if (dataFiring.positionDeviation > 0)
                    {
                        Vector2 circleDev = UnityEngine.Random.insideUnitCircle;
                        Vector3 positionDev = new Vector3(circleDev.x, 0, circleDev.y).normalized * dataFiring.positionDeviation;
                        Debug.DrawLine(firingNew.positionTarget, firingNew.positionTarget + positionDev, Color.gray, 1f);
                        firingNew.positionStart += positionDev;
                        firingNew.positionTarget += positionDev;
                    }

                    // Calculate expected position at the start of travel which relies on fixed part position
                    firingNew.positionStartPredicted = firingNew.positionStart;
                    firingNew.directionStartPredicted = (firingNew.positionTarget - firingNew.positionStart).normalized;

                    // Calculate expected position at the start of travel which relies on projectile visual
                    if (hasVisual && transformFound)
                    {
                        // The index advances before use, so with three linked transforms
                        // successive repeats use indices 1, 2, 0, 1 and so on; with one transform
                        // it stays at 0.
                        transformID += 1;
                        if (transformID >= firingTransformsTemp.Count)
                        {
                            transformID = 0;
                        }

                        Transform tLink = firingTransformsTemp[transformID];
                        firingNew.transformStart = tLink;
                        firingNew.transformStartUsed = true;
                        firingNew.positionStart = Vector3.zero;

                        if (dataFiring.transformBasedDirection)
                        {
                            firingNew.transformBasedDirection = true;
                        }
                        if (dataFiring.transformBasedVelocityMultiplier > 0f)
                        {
                            firingNew.transformBasedVelocityMultiplier = Mathf.Clamp01(dataFiring.transformBasedVelocityMultiplier);
                        }

                        // The clip is sampled at the firing's local time, clamped to the clip, to
                        // read where the linked transform will be then. This moves the visual,
                        // which is why the clip is sampled back to time 0 once all firings are
                        // built.
                        float visualClipLength = job.visualClip.length;
                        float timeFiring = Mathf.Clamp(firingNew.startTimeLocal, 0f, visualClipLength);
                        job.visualClip.SampleAnimation(job.visualInstance.visualLinker.gameObject, timeFiring);

                        firingNew.positionStartPredicted = tLink.position;
                        if (dataFiring.transformBasedDirection)
                        {
                            firingNew.transformBasedDirection = true;
                            firingNew.directionStartPredicted = tLink.forward;
                        }
                    }

                    // Visual gizmos - origin and target position
                    Debug.DrawLine(firingNew.positionStartPredicted, firingNew.positionStartPredicted + firingNew.directionStartPredicted * 6f, Color.yellow, 1f);
                    Debug.DrawLine(firingNew.positionStartPredicted + firingNew.directionStartPredicted * 6f, firingNew.positionTarget + Vector3.up * 6f, Color.gray, 1f);

                    // Visual gizmos - original target and target offset (in case of multi-firing blocks)
                    Debug.DrawLine(startPosition, startPosition + startRotation * dataFiring.targetPosition, Color.gray, 1f);
                    if (i > 0)
                    {
                        Debug.DrawLine(startPosition + startRotation * dataFiring.targetPosition, startPosition + startRotation * dataFiring.targetPosition + startRotation * dataFiring.targetPositionOffset * i, Color.gray, 1f);
                    }
                    Debug.DrawLine(firingNew.positionTarget, firingNew.positionTarget + Vector3.up * 6f, Color.yellow, 1f);

                    // Predicts the hit by casting a ray from 6 units along the predicted direction
                    // toward the target, up to 500 units, against the environment mask. With no
                    // hit, the target position itself is stored.
                    Vector3 positionStart = firingNew.positionStartPredicted + firingNew.directionStartPredicted * 6f;
                    Vector3 directionFromFiringToTarget = (firingNew.positionTarget - positionStart).normalized;
                    if (Physics.Raycast(new Ray(positionStart, directionFromFiringToTarget), out RaycastHit hitPredicted, 500f, LayerMasks.environmentMask))
                    {
                        firingNew.positionHitPredicted = hitPredicted.point;
                        Debug.DrawLine(firingNew.positionHitPredicted, firingNew.positionHitPredicted - directionFromFiringToTarget * 6f, Color.red, 1f);
                    }
                    else
                    {
                        firingNew.positionHitPredicted = firingNew.positionTarget;
                    }

                    // Unless the direction comes from the transform, it is recomputed from the
                    // predicted start to the target, since the start may now be the sampled
                    // transform position.
                    if (!firingNew.transformBasedDirection)
                    {
                        firingNew.directionStartPredicted = (firingNew.positionTarget - firingNew.positionStartPredicted).normalized;
                    }
                }
            }
        }

        // Duration is the latest local firing time, extended to the clip length when a visual is
        // used. A last firing at 2 with a clip of 3.5 gives 3.5; with a clip of 1.5 it stays 2.
        // UpdateAnimations adds this local duration to startTime to get the activity window.
        float endTime = job.firingEndTime;

        if (job.visualUsed)
        {
            job.visualClip.SampleAnimation(visualInstance.visualLinker.gameObject, 0f);
            // The holder stays hidden until UpdateAnimations finds the job active.
            visualInstance.visualHolder.SetActive(false);

            float visualClipLength = job.visualClip.length;
            if (endTime < visualClipLength)
                endTime = visualClipLength;
        }

        job.firingStartTime = Mathf.Min(job.firingStartTime, job.firingEndTime);
        job.duration = endTime;


        Debug.Log
        (
            $"Combat strike blueprint {blueprint.key} scheduled " +
            $"| Start time: {job.startTime:0.##} | Firing start/end: {job.firingStartTime:0.##}-{job.firingEndTime:0.##} | Duration: {job.duration:0.##} | Visual used: {job.visualUsed} " +
            $"| Rotation: {Quaternion.LookRotation(startDirection).eulerAngles}"
        );

        // Up to this point the firing window is local; from here on it is absolute simulation
        // time, while duration stays local.
        job.firingStartTime += job.startTime;
        job.firingEndTime += job.startTime;
        // Baseline that RefreshStrikeTransformFromAction measures its rotation and offset changes
        // against.
        job.positionOrigin = startPosition;
        job.directionOrigin = startDirection;

        ins.jobs.Add(job);

        if (actionID != IDUtility.invalidID)
            ins.jobsByActionID.Add(actionID, job);

        if (targetUnitCombatID != IDUtility.invalidID)
            job.unitCombatIDTarget = targetUnitCombatID;
    }

    /// <summary>
    /// Turns one firing into a projectile entity in the combat context. It returns without spawning
    /// when the part, its activation subsystem, or that subsystem's processed activation or
    /// projectile data is missing. The projectile starts at positionStartPredicted, faces
    /// directionStartPredicted and is aimed at positionTarget. Flags come from the projectile data
    /// blocks, and stats come from the part's cached values. Damage and type-specific components
    /// are then attached through ScheduledAttackSystem.
    /// </summary>
    void ProcessFiring(StrikeJob job, StrikeFiring firing, float simulationTime)
    {
        // Get stats, projectile data
        EquipmentEntity part = firing.part;
        if (part == null || !part.hasPrimaryActivationSubsystem)
            return;

        var subsystem = part.primaryActivationSubsystem.equipmentID.GetEquipmentEntity();
        if (subsystem == null)
            return;

        DataContainerSubsystem bp = subsystem?.dataLinkSubsystem.data;
        var activationData = bp.activationProcessed;
        var projectileData = bp.projectileProcessed;
        if (activationData == null || projectileData == null)
            return;

        // This stays false here. In the asset choice below, keyEnemy is therefore picked whenever
        // it is non-empty, and colorOverrideEnemy whenever it is non-null.
        bool isTargetEnemy = false;

        // Projectile position, direction
        Vector3 position = firing.positionStartPredicted;
        Vector3 target = firing.positionTarget;
        Vector3 direction = (target - position).normalized;

        int exper = part.level.i;
        // The speed stat has a floor of 1, so a zero or missing value still gives a moving
        // projectile.
        float velocity = Mathf.Max(1f, DataHelperStats.GetCachedStatForPart("wpn_speed", part));

        bool useDispersedDamage = false;

        bool isProjectileFalloffAnimated = false;
        bool isProjectileProximityFuse = false;
        bool isDamageSplash = false;
        bool isImpactSplash = false;

        if (projectileData.falloff != null)
            isProjectileFalloffAnimated = projectileData.falloff.animated;

        if (projectileData.fuseProximity != null)
            isProjectileProximityFuse = true;

        if (projectileData.splashDamage != null)
            isDamageSplash = true;

        if (projectileData.splashImpact != null)
            isImpactSplash = true;

        bool deactivateBeforeRange = false;
        if (projectileData.range != null)
            deactivateBeforeRange = projectileData.range.deactivateBeforeRange;

        useDispersedDamage = bp.IsFlagPresent("damage_dispersed");

        // Penetration data, ricochet chance
        int penetrationCharges = Mathf.FloorToInt(DataHelperStats.GetCachedStatForPart("wpn_penetration_charges", part));
        int penetrationCost = Mathf.FloorToInt(DataHelperStats.GetCachedStatForPart("wpn_penetration_unitcost", part));
        int penetrationGeomCost = Mathf.FloorToInt(DataHelperStats.GetCachedStatForPart("wpn_penetration_geomcost", part));
        float penetrationDamageK = DataHelperStats.GetCachedStatForPart("wpn_penetration_damagek", part);
        bool usePenetration = penetrationCharges > 0;

        float ricochetChance = DataHelperStats.GetCachedStatForPart("wpn_proj_ricochet", part);
        float lifetime = DataHelperStats.GetCachedStatForPart("wpn_proj_lifetime", part);

        // Projectile visual: scale, asset key, color override
        string assetKeyProjectile = null;
        Vector3 assetScale = Vector3.one;
        bool useFriendlyProjectile = false;
        DataBlockColorInterpolated assetColorOverride = null;

        if (projectileData.visual != null)
        {
            if (projectileData.visual.body != null)
            {
                var asset = projectileData.visual.body;
                assetScale = projectileData.visual.body.scale;
                // Each axis is clamped separately; a body scale of (0.5, 5, 0.2) becomes (0.75, 4,
                // 0.5).
                assetScale = new Vector3
                (
                    Mathf.Clamp(assetScale.x, 0.75f, 4f),
                    Mathf.Clamp(assetScale.y, 0.75f, 4f),
                    Mathf.Clamp(assetScale.z, 0.5f, 4f)
                );
                assetKeyProjectile = isTargetEnemy || string.IsNullOrEmpty(asset.keyEnemy) ? asset.key : asset.keyEnemy;
                // A projectile visual is attached only when a non-empty asset key was chosen.
                useFriendlyProjectile = !string.IsNullOrEmpty(assetKeyProjectile);

                assetColorOverride = isTargetEnemy || asset.colorOverrideEnemy == null ? asset.colorOverride : asset.colorOverrideEnemy;
            }
        }

        // Inherit velocity
        Vector3 inheritedVelocity = firing.directionStartPredicted;
        Vector3 inheritedVelocityUserObject = firing.transformStartUsed && firing.transformBasedVelocityMultiplier > 0f
            ? job.visualVelocityLast * firing.transformBasedVelocityMultiplier
            : Vector3.zero;

        // The hue comes from the fractional part of the local start time, so firings at 1.25 and
        // 2.25 draw in the same colour; the line lasts 5 seconds.
        Debug.DrawLine(position, position + inheritedVelocity * 6, Color.HSVToRGB(firing.startTimeLocal % 1f, 1f, 1f), 5f);

        // Create projectile
        var entity = Contexts.sharedInstance.combat.CreateEntity();
        entity.AddDataLinkSubsystemProjectile(projectileData);

        if (part != null)
            entity.AddParentPart(part.id.id);

        if (subsystem != null)
            entity.AddParentSubsystem(subsystem.id.id);

        entity.ReplaceScale(assetScale);
        entity.ReplaceLevel(exper);
        entity.ReplacePosition(position);
        entity.ReplaceRotation(Quaternion.LookRotation(inheritedVelocity));
        entity.ReplaceFacing(inheritedVelocity);
        entity.ReplaceTimeToLive(lifetime);
        entity.ReplaceProjectileCollision(LayerMasks.projectileMask, 0f);
        entity.ReplaceProjectileTargetPosition(target);

        if (isProjectileFalloffAnimated)
            entity.isProjectileFalloffAnimated = true;

        if (isProjectileProximityFuse)
            entity.isProjectileProximityFuse = true;

        if (isDamageSplash)
            entity.isDamageSplash = true;

        if (isImpactSplash)
        {
            entity.isImpactSplash = true;
            entity.ImpactSplashOnDamage = projectileData.splashImpact.triggerOnDamage;
        }

        if (useDispersedDamage)
            entity.isDamageDispersed = true;

        // A projectile is primed at spawn unless its range block asks for deactivation before
        // range.
        if (deactivateBeforeRange)
            entity.isProjectilePrimed = false;
        else
            entity.isProjectilePrimed = true;

        if (usePenetration)
        {
            entity.AddProjectilePenetrationInfo(penetrationCharges, penetrationCost, penetrationGeomCost, penetrationDamageK, 0, 0f, 0f, IDUtility.invalidID);
        }

        if (useFriendlyProjectile)
        {
            // Attach projectile visuals if a free visual instance exists
            AssetPoolUtility.AttachInstance(assetKeyProjectile, entity, true);
        }

        // The link is read back from the entity, so when no visual was attached, colouring and
        // range setup are skipped.
        AssetLinker assetLink = entity.hasAssetLink ? entity.assetLink.instance : null;
        bool hasVisuals = assetLink != null;

        if (hasVisuals)
            assetLink.UpdateColors(null, assetColorOverride);

        if (entity.isProjectilePrimed)
            if (hasVisuals && assetLink.fxHelperProjectile != null)
                assetLink.fxHelperProjectile.SetRange(1f);

        // Add components referenced by collision/damage systems
        ScheduledAttackSystem.AddInflictedDamageComponents(part, entity, null);

        ScheduledAttackSystem.AttachTypeSpecificProjectileData(entity, null, part, projectileData, position, inheritedVelocity, velocity, target, ricochetChance, inheritedVelocityUserObject);
    }

    /// <summary>
    /// Marks each cached part entity that is live and enabled as destroyed, then returns all job
    /// visuals before the pools are cleared; returning them afterwards would make ReturnVisual warn
    /// about unknown IDs. Jobs, the action lookup, the pools and the child holders under this
    /// transform are then all cleared.
    /// </summary>
    public static void OnCombatEnd()
    {
        if (ins == null)
            return;

        foreach (KeyValuePair<string, EquipmentEntity> partEntityPair in ins.partEntities)
        {
            EquipmentEntity entity = partEntityPair.Value;
            if (entity == null || entity.isDestroyed || !entity.isEnabled)
                continue;

            entity.isDestroyed = true;
        }
        ins.partEntities.Clear();

        for (int i = ins.jobs.Count - 1; i >= 0; i--)
        {
            StrikeJob job = ins.jobs[i];
            if (job.visualUsed)
            {
                job.visualInstance.visualHolder.SetActive(false);
                job.visualInstance.visualLinker.Stop(false);
                ins.ReturnVisual(job.visualInstance);
            }
        }

        ins.jobs.Clear();
        ins.jobsByActionID.Clear();

        ins.visualPools.Clear();
        UtilityGameObjects.ClearChildren(ins.transform, false);
    }

    /// <summary>
    /// Hands out a visual for a linker prefab. The pool is created on first request. The last
    /// available instance is reused first. Otherwise a new holder is created under this transform
    /// at zero local transform, the prefab is instantiated inside it, and Setup is called. It
    /// returns null once the pool has reached its limit, and AddStrike then refuses the strike.
    /// </summary>
    StrikeJobVisualInstance RequestVisual(AssetLinkerCombatStrike prefab)
    {
        if (ins == null || prefab == null)
            return null;

        int id = prefab.GetInstanceID();
        if (!visualPools.ContainsKey(id))
        {
            visualPools.Add(id, new StrikeJobVisualPool() {
                prefab = prefab,
                instances = new List<StrikeJobVisualInstance>(),
                instancesAvailable = new List<StrikeJobVisualInstance>()
            });
        }

        StrikeJobVisualPool pool = visualPools[id];

        int instancesAvailable = pool.instancesAvailable.Count;
        if (instancesAvailable > 0)
        {
            int i = instancesAvailable - 1;
            StrikeJobVisualInstance instance = pool.instancesAvailable[instancesAvailable - 1];
            pool.instancesAvailable.RemoveAt(i);
            ins.visualsInUse.Add(instance);

            Debug.Log
            (
                $"Using preexisting strike visual for ID {id} / prefab {prefab.name} | Instances now in pool (total, available): {pool.instances.Count}, {pool.instancesAvailable.Count} | Total visuals now in use: {visualsInUse.Count}"
            );

            return instance;
        }

        // The limit counts every instance ever created for this prefab, whether in use or
        // available, so at most ten visuals of one prefab exist at once.
        if (pool.instances.Count >= 10)
        {
            Debug.LogWarning($"Failed to create new item visual instance: pool for ID {id} / prefab {prefab.name} is at the limit (10)");
            return null;
        }

        GameObject visualInstanceHolder = new GameObject();
        visualInstanceHolder.name = prefab.name + "_holder";
        visualInstanceHolder.transform.parent = ins.transform;
        UtilityTransform.SetLocalTransformationToZero(visualInstanceHolder.transform);

        AssetLinkerCombatStrike visualInstance = Instantiate(prefab, visualInstanceHolder.transform, false);
        visualInstance.name = prefab.name;
        UtilityTransform.SetLocalTransformationToZero(visualInstance.transform);
        visualInstance.Setup();
        var instanceNew = new StrikeJobVisualInstance()
        {
            id = id,
            visualHolder = visualInstanceHolder,
            visualLinker = visualInstance
        };
        pool.instances.Add(instanceNew);
        ins.visualsInUse.Add(instanceNew);

        Debug.Log
        (
            $"Creating new strike visual for ID {id} / prefab {prefab.name} | Instances now in pool (total, available): {pool.instances.Count}, {pool.instancesAvailable.Count} | Total visuals now in use: {visualsInUse.Count}"
        );

        return instanceNew;
    }

    /// <summary>
    /// Puts an instance back on its pool's available list. Callers hide the holder and stop the
    /// linker before calling this; the method itself only does the list bookkeeping.
    /// </summary>
    void ReturnVisual(StrikeJobVisualInstance instance)
    {
        if (instance == null)
        {
            Debug.LogWarning($"Failed to return strike visual - received object is null");
            return;
        }

        int id = instance.id;
        if (!visualPools.ContainsKey(id))
        {
            Debug.LogWarning($"Failed to return strike visual - ID {id} is not recognized");
            return;
        }

        StrikeJobVisualPool pool = visualPools[id];
        pool.instancesAvailable.Add(instance);
        ins.visualsInUse.Remove(instance);

        Debug.LogWarning
        (
            $"Returning strike visual for ID {id} / prefab {pool.prefab.name} | Instances now in pool (total, available): {pool.instances.Count}, {pool.instancesAvailable.Count} | Total visuals now in use: {visualsInUse.Count}"
        );
    }

    /// <summary>
    /// Passes the whole job list and the projection time to WorldUICombat for redrawing.
    /// </summary>
    public static void OnProjectionChange(float projectionTime)
    {
        if (ins == null || ins.jobs == null)
            return;

        WorldUICombat.OnStrikeRedraw(ins.jobs, projectionTime);
    }

    #region Classes

    /// <summary>
    /// Runtime state of one scheduled strike, owned by the jobs list and, when it has an action ID,
    /// by jobsByActionID as well.
    /// </summary>
    public class StrikeJob
    {
        public string blueprintKey;
        public bool activeLast;
        /// <summary>
        /// Absolute simulation time at which the job starts. Firing times and duration are measured
        /// from this value.
        /// </summary>
        public float startTime;
        public float timeLast;
        public float timeNormalizedLast;
        /// <summary>
        /// Length of the activity window in seconds, relative to startTime.
        /// </summary>
        public float duration;
        public Vector3 positionOrigin;
        public Vector3 directionOrigin;
        /// <summary>
        /// Earliest and latest firing times, stored as absolute simulation time once AddStrike
        /// finishes.
        /// </summary>
        public float firingStartTime;
        public float firingEndTime;

        /// <summary>
        /// Holds invalidID for strikes that were not scheduled through an action.
        /// </summary>
        public int actionID = IDUtility.invalidID;
        public int unitCombatIDTarget = IDUtility.invalidID;

        public bool visualUsed;
        public AnimationClip visualClip;
        public StrikeJobVisualInstance visualInstance;
        /// <summary>
        /// World velocity and position of the linker from the last active update, used for
        /// inherited projectile velocity.
        /// </summary>
        public Vector3 visualVelocityLast;
        public Vector3 visualPositionLast;

        // Firing data - populated when creating the job
        public List<StrikeFiring> firings;
        /// <summary>
        /// One-shot entries expanded from the blueprint's timed functions; null when the job has no
        /// visual or no timed functions.
        /// </summary>
        public List<DataBlockStrikeFunctionTimedProcessed> functionsTimed;
    }

    /// <summary>
    /// All instances ever created for one prefab, plus the subset currently free to hand out.
    /// </summary>
    public class StrikeJobVisualPool
    {
        public AssetLinkerCombatStrike prefab;
        public List<StrikeJobVisualInstance> instances;
        public List<StrikeJobVisualInstance> instancesAvailable;
    }

    public class StrikeJobVisualInstance
    {
        /// <summary>
        /// Instance ID of the prefab the visual was made from, used as the pool key.
        /// </summary>
        public int id;
        public GameObject visualHolder;
        public AssetLinkerCombatStrike visualLinker;
    }

    public class StrikeFiring
    {
        /// <summary>
        /// Seconds after the job's startTime at which this firing spawns.
        /// </summary>
        public float startTimeLocal;
        public bool transformStartUsed;
        public Transform transformStart;
        public bool transformBasedDirection;
        public float transformBasedVelocityMultiplier;
        public float travelTimeExpected;
        /// <summary>
        /// World start point; zero when transformStartUsed, since the start then comes from the
        /// visual.
        /// </summary>
        public Vector3 positionStart;
        public Vector3 positionTarget;
        /// <summary>
        /// Start point and direction the projectile actually spawns with; for transform-driven
        /// firings they come from the clip sampled at the firing time.
        /// </summary>
        public Vector3 positionStartPredicted;
        public Vector3 directionStartPredicted;
        /// <summary>
        /// Environment hit found by the scheduling raycast, or the target position when the ray hit
        /// nothing.
        /// </summary>
        public Vector3 positionHitPredicted;

        [HideInInspector]
        public EquipmentEntity part;
    }

    #endregion

    #region Data

    /// <summary>
    /// Scratch list shared by all AddStrike calls and cleared for each firing block; it holds the
    /// transforms linked from the block's keys.
    /// </summary>
    static List<Transform> firingTransformsTemp = new List<Transform>();

    #endregion
}
