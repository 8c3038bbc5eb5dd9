/*
 * This ends a projectile's flight when something triggers it and decides whether it explodes or
 * goes inert. Only an environment hit whose hit response disables environment triggering leaves it
 * inert; every other case explodes. Exploding starts a destruction sequence at the contact point
 * or the projectile's position. Going inert returns its pooled rigidbody, strips its movement and
 * silences its visuals. Both paths remove collision and guidance components. Then it plays
 * deactivation effects and sounds and, in weapon debug mode, logs flight times, averaging them per
 * parent action in a static table that OnCombatStart clears.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public static class ProjectileUtility
    {
        /// <summary>
        /// Flight times collected per parent action id across calls and combats until OnCombatStart
        /// clears them; this is only written while weapon debugging is on.
        /// </summary>
        private static Dictionary<int, List<float>> arrivalTimesPerAction = new Dictionary<int, List<float>>();
        
        public static void TriggerProjectile(this CombatEntity p, ProjectileTriggerSource source)
        {
            if (p == null)
                return;

            // The stat is counted on every non-null trigger, inert ones included.
            CombatStatUtility.IncrementProjectileStat(p);

            bool explode = true;
            // Computed before any components are removed below, since the inert path strips the
            // movement components this test reads; it later flips the deactivation effect's
            // direction.
            bool mechOrHull = p.hasMovementSpeedCurrent && !p.SimpleMovement && !p.hasAuthoritativeRigidbody && !p.hasSimpleForce;
            
            var dlSubsystemProjectile = p.hasDataLinkSubsystemProjectile ? p.dataLinkSubsystemProjectile.data : null;

            if (dlSubsystemProjectile != null)
            {
                // Without subsystem projectile data, the projectile always explodes.
                if (source == ProjectileTriggerSource.Environment)
                {
                    var hitResponse = dlSubsystemProjectile.hitResponse;
                    if (hitResponse != null && !hitResponse.envHitTrigger)
                        explode = false;
                }

                if (!explode)
                {
                    var fuseProximity = dlSubsystemProjectile.fuseProximity;
                    // A projectile is primed only when it does not explode and its proximity fuse
                    // is marked inert before a hit.
                    if (fuseProximity != null && fuseProximity.inertBeforeHit)
                        p.isProjectilePrimed = true;
                }
            }

            if (explode)
            {
                // A collision contact point is preferred over the entity position as the spot
                // where destruction starts.
                bool positionKnown = p.hasPosition || p.hasCollisionContactPoint;
                if (positionKnown)
                {
                    Vector3 triggerPosition = p.hasCollisionContactPoint ? p.collisionContactPoint.position : p.position.v;
                    p.ReplaceProjectileDestructionProgress(0f);
                    p.ReplaceProjectileDestructionPosition(triggerPosition);
                }
                else
                {
                    // With no known position there is nowhere to run the destruction sequence, so
                    // the entity is marked destroyed directly.
                    p.isDestroyed = true;
                }
            }

            // These removals run on both paths, so neither an exploding nor an inert projectile
            // keeps colliding or steering.
            if (p.hasProjectileCollision)
                p.RemoveProjectileCollision();
            if (p.hasProjectileGuidancePID)
                p.RemoveProjectileGuidancePID();
            if (p.hasProjectileGuidanceProgress)
                p.RemoveProjectileGuidanceProgress();
            if (p.hasProjectileGuidanceTargetBlend)
                p.RemoveProjectileGuidanceTargetBlend();
            if (p.hasProjectileGuidanceTargetOffset)
                p.RemoveProjectileGuidanceTargetOffset();
            if (p.hasProjectileRigidbodyDriverInput)
                p.RemoveProjectileRigidbodyDriverInput();

            if (explode)
            {
                CombatReplayHelper.OnProjectileEnd(p);
                if (p.hasAssetLink)
                    p.assetLink.instance.Stop();
            }
            else
            {
                // The rigidbody is read and returned to the pool before its component is removed,
                // which would lose the reference.
                if (p.hasAuthoritativeRigidbody)
                {
                    var rb = p.authoritativeRigidbody.rb;
                    ScheduledAttackSystem.rigidbodyPool.Return(rb);
                    p.RemoveAuthoritativeRigidbody();
                }

                if (p.hasVelocity)
                    p.ReplaceVelocity(Vector3.zero);
                if (p.hasSimpleForce)
                    p.RemoveSimpleForce();
                if (p.SimpleMovement)
                    p.SimpleMovement = false;
                if (p.SimpleFaceMotion)
                    p.SimpleFaceMotion = false;
                if (p.hasMovementSpeedCurrent)
                    p.RemoveMovementSpeedCurrent();

                // The view is stopped and every value of its projectile effect helper is set to 0
                // when one exists.
                if (p.hasAssetLink)
                {
                    var view = p.assetLink.instance;
                    view.Stop();
                    if (view.fxHelperProjectile != null)
                        view.fxHelperProjectile.SetAll(0f);
                }
            }

            if (dlSubsystemProjectile != null)
            {
                // Deactivation visuals play only on expiration, only with a known position and
                // only when a deactivation asset key is set; the scale defaults to one.
                if (source == ProjectileTriggerSource.Expiration && p.hasPosition)
                {
                    var effectDeactivationDBAsset = dlSubsystemProjectile.visual?.deactivation;
                    string effectDeactivationVisualKey = effectDeactivationDBAsset?.key;
                    Vector3 visualScale = effectDeactivationDBAsset?.scale ?? Vector3.one; 
                    if (!string.IsNullOrEmpty(effectDeactivationVisualKey))
                    {
                        Vector3 effectPosition = p.position.v;
                        Vector3 effectForward = p.hasRotation ? p.rotation.q * Vector3.forward : Vector3.forward; 
                        // The forward vector uses the movement test taken before components were
                        // stripped, and is reversed for those projectiles.
                        if (mechOrHull)
                            effectForward = -effectForward;
                        AssetPoolUtility.ActivateInstance(effectDeactivationVisualKey, effectPosition, effectForward, visualScale);
                    }
                }

                var guidanceAudio = dlSubsystemProjectile.guidanceAudio;
                // On the inert path any rigidbody was already removed above, so this is null there
                // and no expiration sound plays.
                var rigidbodyPooled = p.hasAuthoritativeRigidbody ? p.authoritativeRigidbody.rb : null;
                var transform = rigidbodyPooled?.rb.transform;

                if (transform != null && guidanceAudio != null)
                {
                    if (!string.IsNullOrEmpty(guidanceAudio.soundOnExpiration))
                    {
                        AudioUtility.CreateLinkedAudioEvent(guidanceAudio.soundOnExpiration, transform);
                    }
                }

                if (DataShortcuts.debug.debugWeapons)
                {
                    if (p.hasFlightInfo)
                    {
                        if (dlSubsystemProjectile.guidanceData != null)
                        {
                            // Straight-line distance from the flight origin, compared in the log
                            // with the distance actually travelled.
                            float distanceDirect = Vector3.Distance(p.flightInfo.origin, p.position.v);
                            float distanceTravel = p.flightInfo.distance;

                            if (p.hasParentAction)
                            {
                                var parentActionID = p.parentAction.actionID;
                                List<float> arrivalTimes = null;
                                
                                // The average includes the current flight. For example, earlier
                                // times of 2 s and 3 s plus this 4 s flight average to 3 s.
                                if (arrivalTimesPerAction.TryGetValue(parentActionID, out arrivalTimes))
                                {
                                    arrivalTimes.Add(p.flightInfo.time);
                                    var arrivalListCount = arrivalTimes.Count;
                                    float total = 0f;
                                    foreach (float item in arrivalTimes)
                                        total += item;
                                    float averageArrivalTime = total / arrivalListCount;
                                    
                                    Debug.Log($"Guided proj. {p.ToLog()} triggered after {p.flightInfo.time:0.##}s | Average for action {parentActionID}: {averageArrivalTime:0.##} | Distance (direct/travel): {distanceDirect:0.##}/{distanceTravel:0.##}m");
                                }
                                else
                                {
                                    // The first projectile of an action creates its list, so later
                                    // ones can average against it.
                                    arrivalTimes = new List<float>() {p.flightInfo.time};
                                    arrivalTimesPerAction.Add(parentActionID, arrivalTimes);
                                    Debug.Log($"Guided proj. {p.ToLog()} triggered after {p.flightInfo.time:0.##}s | First for action {parentActionID} | Distance (direct/travel): {distanceDirect:0.##}/{distanceTravel:0.##}m");
                                }
                            }
                            else
                            {
                                Debug.Log($"Guided proj. {p.ToLog()} triggered after {p.flightInfo.time:0.##}s | Distance (direct/travel): {distanceDirect:0.##}/{distanceTravel:0.##}m");
                            }
                        }
                        else
                        {
                            float distanceFlat = Vector3.Distance(p.flightInfo.origin, p.position.v);
                            UnityEngine.Debug.Log($"Simple proj. {p.ToLog()} triggered after {p.flightInfo.time:0.##}s | Distance: {distanceFlat:0.##}");
                        }
                    }
                }
            }
        }

        public static void OnCombatStart()
        {
            // Clearing this keeps arrival times from an earlier combat out of the new averages.
            arrivalTimesPerAction.Clear();
        }
    }
}
