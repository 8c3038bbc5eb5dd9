/*
 * Static helpers that look up asset pools by key in DataMultiLinker<DataContainerAssetPool>, check
 * out instances, place them and optionally play them. Every ActivateInstance overload ends in the
 * quaternion overload. A non-negative delay routes the request through Co.DelayScaled and
 * ActivateInstanceDelayed, which calls back in with the default delay of -1, so it activates at
 * once instead of rescheduling. Instances attached to combat or overworld entities are recorded on
 * the entity's asset key and link, and ReturnAttachedInstance later uses that stored key to find
 * the pool again. Activation throttling state lives on each pool, and trail reconstruction reuses
 * one static point list.
 */
using Ara;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class AssetPoolUtility
    {
        /// <summary>
        /// Returns false with a warning when no pool exists for the key; otherwise the answer comes
        /// from the pool itself, with blockReuse passed through unchanged.
        /// </summary>
        public static bool IsInstanceAvailable(string key, bool blockReuse = false)
        {
            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(key);
            if (pool == null)
            {
                Debug.LogWarning($"An instance of pooled asset with key {key} is not available due to null pool data");
                return false;
            }

            return pool.IsInstanceAvailable(blockReuse);
        }

        /// <summary>
        /// Hands back whatever the pool's standalone checkout returns, with no placement, playback,
        /// throttling, replay recording or color update. The caller positions and plays it.
        /// </summary>
        public static AssetLinker ActivateInstanceStandalone(string key)
        {
            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(key, true);
            if (pool == null)
            {
                Debug.LogWarning($"Failed to get unique instance using pool asset with key {key} due to null pool data");
                return null;
            }
            var instance = pool.GetInstanceStandalone();
            return instance;
        }

        /// <summary>
        /// Faces world forward at unit scale and always passes replay and blockReuse as false, so
        /// the activation is recorded for replay and is subject to the pool's throttle.
        /// </summary>
        public static AssetLinker ActivateInstance(string key, Vector3 position, Transform parent = null, bool play = true, bool clearPS = false, DataBlockFloat01 hueOffset = null, DataBlockColorInterpolated projectileColorOverride = null, float delay = -1f)
        {
            return ActivateInstance(key, position, Vector3.forward, Vector3.one, parent, play, clearPS, false, false, hueOffset, projectileColorOverride, delay);
        }

        /// <summary>
        /// Same as the position-only overload but with the caller's facing. Replay and blockReuse
        /// are still forced to false.
        /// </summary>
        public static AssetLinker ActivateInstance(string key, Vector3 position, Vector3 forward, Transform parent = null, bool play = true, bool clearPS = false, DataBlockFloat01 hueOffset = null, DataBlockColorInterpolated projectileColorOverride = null, float delay = -1f)
        {
            return ActivateInstance(key, position, forward, Vector3.one, parent, play, clearPS, false, false, hueOffset, projectileColorOverride, delay);
        }

        public static AssetLinker ActivateInstance(string key, Vector3 position, Vector3 forward, Vector3 scale, Transform parent = null, bool play = true, bool clearPS = false, bool replay = false, bool blockReuse = false, DataBlockFloat01 hueOffset = null, DataBlockColorInterpolated colorOverride = null, float delay = -1f)
        {
            // Quaternion.LookRotation has no meaningful result for a zero vector, so a zero
            // forward falls back to the identity rotation. Up is always world up.
            var rotation = forward != Vector3.zero ? Quaternion.LookRotation(forward, Vector3.up) : Quaternion.identity;
            return ActivateInstance(key, position, rotation, scale, parent, play, clearPS, replay, blockReuse, hueOffset, colorOverride, delay);
        }

        /// <summary>
        /// Scheduler callback for delayed activations: unboxes the description and activates
        /// immediately. The delay is omitted, so the default -1 applies and the request is not
        /// deferred a second time.
        /// </summary>
        private static void ActivateInstanceDelayed(object descArg)
        {
            var desc = (ActivationDescription)descArg;
            ActivateInstance(desc.key, desc.position, desc.rotation, desc.scale, desc.parent, desc.play, desc.clearPS, desc.replay, desc.blockReuse, desc.hueOffset, desc.colorOverride);
        }

        /// <summary>
        /// Carries every argument of a deferred activation as one object for the scheduler. It has
        /// no delay field because by the time it is used the delay has already elapsed.
        /// </summary>
        public struct ActivationDescription
        {
            public string key;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            public Transform parent;
            public bool play;
            public bool clearPS;
            public bool replay;
            public bool blockReuse;
            public DataBlockFloat01 hueOffset;
            public DataBlockColorInterpolated colorOverride;

            public ActivationDescription(string key, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent = null, bool play = true, bool clearPS = false, bool replay = false, bool blockReuse = false, DataBlockFloat01 hueOffset = null, DataBlockColorInterpolated colorOverride = null)
            {
                this.key = key;
                this.position = position;
                this.rotation = rotation;
                this.scale = scale;
                this.parent = parent;
                this.play = play;
                this.clearPS = clearPS;
                this.replay = replay;
                this.blockReuse = blockReuse;
                this.hueOffset = hueOffset;
                this.colorOverride = colorOverride;
            }
        }

        public static AssetLinker ActivateInstance(string key, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent = null, bool play = true, bool clearPS = false, bool replay = false, bool blockReuse = false, DataBlockFloat01 hueOffset = null, DataBlockColorInterpolated colorOverride = null, float delay = -1f)
        {
            // Any delay of zero or more, including exactly 0, is deferred. The caller gets null,
            // so code that needs the instance must pass a negative delay.
            if (delay >= 0)
            {
                Co.DelayScaled(delay, ActivateInstanceDelayed, new ActivationDescription(key, position, rotation, scale, parent, play, clearPS, replay, blockReuse, hueOffset, colorOverride));
                return null;
            }

            bool debug = false;
            // Verbose logging happens only when presentation debugging is on, a debug key is set
            // and it equals this key.
            if (DataMultiLinkerAssetPools.Presentation.debug && !string.IsNullOrEmpty(DataMultiLinkerAssetPools.Presentation.debugKey))
                debug = key == DataMultiLinkerAssetPools.Presentation.debugKey;
            if (debug) Debug.Log($"Asset activated: {key} | Position: {position} | Rotation: {rotation.eulerAngles} | Scale: {scale} | Play: {play} | Clear: {clearPS}");

            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(key);
            if (pool == null)
            {
                Debug.LogWarning($"Failed to activate pooled asset with key {key} due to null pool data");
                return null;
            }

            // - Refrain from activating an instance if the last request was too recent and its position hasn't changed enough
            float time = Time.time;
            // The throttle only applies when the pool enables thresholds and the caller did not
            // ask for blockReuse. Distance is compared squared. With timeThreshold 0.1 and
            // positionThresholdDistSq 0.25, a request 0.05s after the last one and 0.3 units away
            // (0.09 squared) is dropped. The same request 1 unit away (1.0 squared) proceeds.
            if (pool.thresholdsActivated && !blockReuse && (time - pool.lastRequestTime < pool.timeThreshold))
                if ((position - pool.lastRequestPosition).sqrMagnitude < pool.positionThresholdDistSq)
                    return null;

            // A pool that cannot supply an instance yields null. The throttle timestamp is then
            // left untouched, so a failed checkout does not open a new throttle window.
            var instance = pool.GetInstance(blockReuse);
            if (instance == null)
                return null;

            // The time and position are recorded only after a successful checkout, so requests
            // that were dropped or failed never reset the window.
            if (pool.thresholdsActivated)
            {
                pool.lastRequestTime = time;
                pool.lastRequestPosition = position;
            }

            var instanceTransform = instance.transform;
            // Scale, position and rotation are set in world terms first. Assigning
            // Transform.parent afterwards keeps that world pose, so the instance lands where
            // requested under any parent.
            instanceTransform.localScale = scale;
            instanceTransform.SetPositionAndRotation(position, rotation);
            if (parent != null)
                instanceTransform.parent = parent;

            // Activations made with replay set to false are recorded for combat replay. The final
            // world rotation and lossyScale are recorded, so any parenting is already reflected.
            // Callers pass replay as true to skip this recording.
            if (!replay)
                CombatReplayHelper.OnAssetStandaloneActivated(pool, position, instanceTransform.rotation, instanceTransform.lossyScale, hueOffset, colorOverride);

            // Playback is optional. clearPS is only used when playing and is forwarded to the
            // instance's Play.
            if (play)
                instance.Play(clearPS);

            // Important so that asset can have its own color behaviors replicated since certain combat entities use this even instead of a regular entity hence no entity to check for these offsets
            instance.UpdateColors(hueOffset, colorOverride);

            return instance;
        }

        /// <summary>
        /// Checks out a pooled instance with reuse allowed and binds it to a combat entity. The
        /// entity must exist and have a position, otherwise nothing is checked out. No throttle and
        /// no standalone replay recording apply here. The trail, if any, is tagged for replay under
        /// the entity's id instead.
        /// </summary>
        public static void AttachInstance(string key, CombatEntity entityCombat, bool play = true)
        {
            if (entityCombat == null)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} due to null combat entity target");
                return;
            }

            if (!entityCombat.hasPosition)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} for combat entity {entityCombat.ToLog()} due to target not having a position");
                return;
            }

            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(key, true);
            if (pool == null)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} for combat entity {entityCombat.ToLog()} due to null pool data");
                return;
            }

            var linker = pool.GetInstance(false);
            if (linker == null)
            {
                Debug.LogWarning($"Failed to get an instance of pooled asset {key} for combat entity {entityCombat.ToLog()}");
                return;
            }

            // Storing the key and link is what lets ReturnAttachedInstance find the pool and the
            // instance again later.
            entityCombat.ReplaceAssetKey(key);
            entityCombat.ReplaceAssetLink(key, linker);
            if (linker.trail != null)
            {
                linker.trail.replayRecording = true;
                linker.trail.replayID = entityCombat.id.id;
            }

            var linkerTransform = linker.transform;
            linkerTransform.position = entityCombat.position.v;
            // Orientation priority is facing, then rotation, then identity. A missing scale
            // component resets scale to one, so a reused instance never keeps the previous owner's
            // transform.
            if (entityCombat.hasFacing)
            {
                linkerTransform.forward = entityCombat.facing.v;
            }
            else if (entityCombat.hasRotation)
            {
                linkerTransform.rotation = entityCombat.rotation.q;
            }
            else
            {
                linkerTransform.rotation = Quaternion.identity;
            }

            if (entityCombat.hasScale)
            {
                linkerTransform.localScale = entityCombat.scale.v;
            }
            else
            {
                linkerTransform.localScale = Vector3.one;
            }

            if (play)
                linker.Play();
        }

        /// <summary>
        /// Same binding as the combat AttachInstance, but the caller supplies an instance already
        /// checked out, so no pool is consulted. The key only labels the entity's link, and
        /// ReturnAttachedInstance later looks up the pool by that key.
        /// </summary>
        public static void AttachInstanceWithoutCheckout(string key, AssetLinker instance, CombatEntity entityCombat, bool play)
        {
            if (entityCombat == null)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} due to null combat entity target");
                return;
            }

            if (!entityCombat.hasPosition)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} for combat entity {entityCombat.ToLog()} due to target not having a position");
                return;
            }

            if (instance == null)
            {
                Debug.LogWarning($"Failed to get an instance of pooled asset {key} for combat entity {entityCombat.ToLog()}");
                return;
            }

            entityCombat.ReplaceAssetKey(key);
            entityCombat.ReplaceAssetLink(key, instance);
            if (instance.trail != null)
            {
                instance.trail.replayRecording = true;
                instance.trail.replayID = entityCombat.id.id;
            }

            var linkerTransform = instance.transform;
            linkerTransform.position = entityCombat.position.v;
            if (entityCombat.hasFacing)
            {
                linkerTransform.forward = entityCombat.facing.v;
            }
            else if (entityCombat.hasRotation)
            {
                linkerTransform.rotation = entityCombat.rotation.q;
            }
            else
            {
                linkerTransform.rotation = Quaternion.identity;
            }

            if (entityCombat.hasScale)
            {
                linkerTransform.localScale = entityCombat.scale.v;
            }
            else
            {
                linkerTransform.localScale = Vector3.one;
            }

            if (play)
                instance.Play();
        }

        /// <summary>
        /// Overworld counterpart of the combat attach. Its trail has replay recording switched off
        /// and gets no replay id, and play has no default.
        /// </summary>
        public static void AttachInstance(string key, OverworldEntity entityOverworld, bool play)
        {
            if (entityOverworld == null)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} due to null overworld entity target");
                return;
            }

            if (!entityOverworld.hasPosition)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} for overworld entity {entityOverworld.ToLog()} due to target not having a position");
                return;
            }

            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(key, true);
            if (pool == null)
            {
                Debug.LogWarning($"Failed to attach pooled asset with key {key} for overworld entity {entityOverworld.ToLog()} due to null pool data");
                return;
            }

            var linker = pool.GetInstance(false);
            if (linker == null)
            {
                Debug.LogWarning($"Failed to get an instance of pooled asset {key} for overworld entity {entityOverworld.ToLog()}");
                return;
            }

            entityOverworld.ReplaceAssetKey(key);
            entityOverworld.ReplaceAssetLink(key, linker);
            if (linker.trail != null)
            {
                linker.trail.replayRecording = false;
            }

            var linkerTransform = linker.transform;
            linkerTransform.position = entityOverworld.position.v;
            if (entityOverworld.hasFacing)
            {
                linkerTransform.forward = entityOverworld.facing.v;
            }
            else if (entityOverworld.hasRotation)
            {
                linkerTransform.rotation = entityOverworld.rotation.q;
            }
            else
            {
                linkerTransform.rotation = Quaternion.identity;
            }

            if (entityOverworld.hasScale)
            {
                linkerTransform.localScale = entityOverworld.scale.v;
            }
            else
            {
                linkerTransform.localScale = Vector3.one;
            }

            if (play)
                linker.Play();
        }

        /// <summary>
        /// Gives a combat entity's linked instance back to the pool named by its stored key. It
        /// returns silently for a null entity or one with no link, and warns if the pool or
        /// instance is missing. The entity's asset link components are not removed here.
        /// </summary>
        public static void ReturnAttachedInstance(CombatEntity entity)
        {
            if (entity == null || !entity.hasAssetLink)
                return;
            
            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(entity.assetLink.key, true);
            var linker = entity.assetLink.instance;

            if (pool == null)
            {
                Debug.LogWarning($"Failed to return pooled instance from entity {entity.ToLog()} | No pool with key {entity.assetLink.key} found");
                return;
            }

            if (linker == null)
            {
                Debug.LogWarning($"Failed to return pooled instance from entity {entity.ToLog()} | Pool {entity.assetLink.key} can't be refilled due to null reference on asset link component");
                return;
            }

            pool.ReturnInstance(linker);
        }

        /// <summary>
        /// Overworld counterpart of the combat return, with identical lookups and warnings.
        /// </summary>
        public static void ReturnAttachedInstance(OverworldEntity entity)
        {
            if (entity == null || !entity.hasAssetLink)
                return;

            var pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(entity.assetLink.key, true);
            var linker = entity.assetLink.instance;

            if (pool == null)
            {
                Debug.LogWarning($"Failed to return pooled instance from entity {entity.ToLog()} | No pool with key {entity.assetLink.key} found");
                return;
            }

            if (linker == null)
            {
                Debug.LogWarning($"Failed to return pooled instance from entity {entity.ToLog()} | Pool {entity.assetLink.key} can't be refilled due to null reference on asset link component");
                return;
            }

            pool.ReturnInstance(linker);
        }

        /// <summary>
        /// Calls ReturnAll on every registered pool. Entities that were attached still hold their
        /// asset link components afterwards.
        /// </summary>
        public static void ReturnAllInstances()
        {
            foreach (var p in DataMultiLinker<DataContainerAssetPool>.data)
            {
                var pool = p.Value;
                pool.ReturnAll();
            }
        }

        /// <summary>
        /// Same sweep over every pool, but through the pools' standalone return.
        /// </summary>
        public static void ReturnAllInstancesStandalone()
        {
            foreach (var p in DataMultiLinker<DataContainerAssetPool>.data)
            {
                var pool = p.Value;
                pool.ReturnAllInstanceStandalone();
            }
        }

        /// <summary>
        /// Scratch buffer shared by every UpdateTrailFromReplay call. It is cleared at the start of
        /// each call, so its contents only stay meaningful until the next call.
        /// </summary>
        private static List<AraTrail.Point> trailPointsTemp = new List<AraTrail.Point>();

        /// <summary>
        /// Rebuilds a trail as it would look at timeRequested from recorded keyframes, without
        /// running the trail forward. Keyframes not yet started or already ended are filtered out.
        /// The rest are advanced by the time since they started, converted into the parent's local
        /// space if a parent is given, and handed to the trail in one SetPoints call. A null or
        /// empty keyframe list leaves the trail untouched.
        /// </summary>
        public static void UpdateTrailFromReplay(AraTrail trail, List<ReplayKeyframeTrailPoint> keyframesTrail, float duration, float timeRequested, float trailStartTimeOffset = 0f, bool trailStartSplineAware = false, bool trailEndSplineAware = false, Transform parent = null, bool snapLastPoint = true)
        {
            // - Added parameters for filtering out keyframes around the start/end time of the request in case the trail is wrongly synchronized with the replay history (so we can fix old trail replays)
            // - Calibrate by running a stateless simulation
            // - Added perlin noise support

            if (keyframesTrail == null || keyframesTrail.Count == 0)
                return;

            // Clearing and disabling emission means the only points on the trail are the
            // reconstructed ones, not points the trail would add from its own movement.
            trail.Clear();
            trail.emit = false;

            // Time remaining until the end of the recording. For example, duration 5 and
            // timeRequested 4.9 gives 0.1.
            float requestedAge = duration - timeRequested;
            bool trailPhysics = trail.enablePhysics;
            bool trailPerlin = trail.perlinNoise;
            Vector3 trailGravity = trail.gravity;
            // The spline-aware neighbor keeping below only takes effect when the trail's
            // smoothness is above 1.
            bool trailStartSplineEnabled = trailStartSplineAware && trail.smoothness > 1;
            bool trailEndSplineEnabled = trailEndSplineAware && trail.smoothness > 1;
            int lengthKeyframesTrail = keyframesTrail.Count;
            int lengthKeyframesTrailLast = lengthKeyframesTrail - 1;
            // The start offset shifts only the start-time test. The end-time test, life and delay
            // all use the unshifted timeRequested.
            float adjustedTimeRequested = timeRequested + trailStartTimeOffset;
            bool trailUsesParent = parent != null;

            trailPointsTemp.Clear();

            for (int i = 0; i < lengthKeyframesTrail; i++)
            {
                var keyframeTrail = keyframesTrail[i];

                // - Optional filtering of start/end points relative to the requested times (to account for old bad data)

                if (keyframeTrail.timeStart > adjustedTimeRequested)
                {
                    // A keyframe that has not started yet is normally dropped. With start splines
                    // on, it is kept if either of the two preceding keyframes has started, so the
                    // spline has neighbors. At i = 0 both neighbor indices clamp to 0, the
                    // keyframe itself, so it is still dropped.
                    if (!trailStartSplineEnabled)
                        continue;
                    
                    int prevIndex = Mathf.Max(i - 1, 0);
                    var keyframeTrailPrev = keyframesTrail[prevIndex];
                    int prevPrevIndex = Mathf.Max(i - 2, 0);
                    var keyframeTrailPrevPrev = keyframesTrail[prevPrevIndex];

                    if (keyframeTrailPrev.timeStart > adjustedTimeRequested && keyframeTrailPrevPrev.timeStart > adjustedTimeRequested)
                        continue;
                }

                if (keyframeTrail.timeEnd < timeRequested)
                {
                    if (!trailEndSplineEnabled)
                        continue;

                    // Mirror of the start case for keyframes that have already ended. At the last
                    // index both neighbors clamp to the keyframe itself, so an expired final
                    // keyframe is always dropped.
                    int nextIndex = Mathf.Min(i + 1, lengthKeyframesTrailLast);
                    var keyframeTrailNext = keyframesTrail[nextIndex];
                    int nextNextIndex = Mathf.Min(i + 2, lengthKeyframesTrailLast);
                    var keyframeTrailNextNext = keyframesTrail[nextNextIndex];

                    if (keyframeTrailNext.timeEnd < timeRequested && keyframeTrailNextNext.timeEnd < timeRequested)
                        continue;
                }

                // - Simulation using stored height positions

                float life = keyframeTrail.timeEnd - timeRequested; // - Believed to be correct but really hard to verify

                // - Calibration

                float lifeCalibratedRatio = Mathf.Clamp01(requestedAge * 5); // - This assumes the animation lasts for 0.2s and gradually reintroduces the accurate life values
                // Blends life from requestedAge toward the keyframe's own life. With requestedAge
                // 0.1 the ratio is Clamp01(0.5) = 0.5, giving the midpoint. At a requestedAge of
                // 0.2 or more the ratio is 1 and the keyframe's life is used unchanged.
                float lifeCalibrated = Mathf.Lerp(requestedAge, life, lifeCalibratedRatio);

                // - Attempted implementation of stateless point advancement using the instantiation time

                float delay = timeRequested - keyframeTrail.timeStart;
                // Delay is the time since the keyframe started. For example, timeStart 2.0 and
                // timeRequested 2.5 gives 0.5.
                var position = keyframeTrail.position;
                var velocity = keyframeTrail.velocity;

                // Uses closed-form projectile motion: position gains g·d²/2 plus the recorded
                // velocity times d, and the stored velocity gains g·d. With gravity (0,-9.81,0)
                // and d = 0.5, velocity y drops by 4.905 and position y by about 1.226. The
                // position term reads the keyframe's original velocity, not the already updated
                // one.
                if (trailPhysics)
                {
                    velocity += trailGravity * delay;
                    position += trailGravity * (0.5f * delay * delay);
                    position += keyframeTrail.velocity * delay;
                }

                // Perlin drift is a linear offset along the recorded direction. It is applied
                // whether or not physics is enabled.
                if (trailPerlin)
                {
                    position += keyframeTrail.perlinDirection * delay;
                }

                var perlinDir = keyframeTrail.perlinDirection;
                var tangent = keyframeTrail.tangent;
                var normal = keyframeTrail.normal;

                if (trailUsesParent)
                {
                    // Points, vectors and directions use different inverse transforms: vectors are
                    // affected by the parent's scale, while tangent, normal and perlin direction
                    // keep their length.
                    position = parent.InverseTransformPoint(position);
                    velocity = parent.InverseTransformVector(velocity);
                    perlinDir = parent.InverseTransformDirection(perlinDir);
                    tangent = parent.InverseTransformDirection(tangent);
                    normal = parent.InverseTransformDirection(normal);
                }

                // Every point is marked continuous, so the reconstructed trail is drawn as a
                // single unbroken strip.
                var trailPoint = new AraTrail.Point()
                {
                    life = lifeCalibrated,
                    position = position,
                    velocity = velocity,
                    perlinDirection = perlinDir,
                    tangent = tangent,
                    normal = normal,
                    color = keyframeTrail.color,
                    thickness = keyframeTrail.thickness,
                    texcoord = keyframeTrail.texcoord,
                    discontinuous = false
                };

                trailPointsTemp.Add(trailPoint);
            }

            // The last point is snapped or not depending on snapLastPoint, which defaults to true.
            trail.SetPoints(trailPointsTemp, snapLastPoint);
        }
    }
}
