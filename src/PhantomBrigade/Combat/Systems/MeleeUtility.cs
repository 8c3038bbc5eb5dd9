/*
 * Detects melee contact between units in three ways: a sphere-cast of a dash path against the
 * environment, a per-segment hitbox sweep along a shockwave's points, and a box overlap around an
 * attacker during animation playback. The shockwave path clears the shared id sets, builds one box
 * per pair of neighbouring points, and sends every overlapping unit through the five-argument
 * VerifyMeleeHit into overlapEntitiesConfirmed. It then either syncs painted flags and preview UI
 * (prediction mode) or applies impacts and records contacts on the action. The playback path
 * passes its overlap results to the three-argument VerifyMeleeHit, which applies impacts right
 * away. All paths share static buffers, so each call overwrites what the previous call left there.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Action;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Combat;
using Area;
using System;
using System.Collections.Generic;
using Entitas;
using Pathfinding;

namespace PhantomBrigade.Combat.Systems
{
    public static class MeleeUtility
    {
        /// <summary>
        /// Built lazily by CheckInit and used only in prediction mode to sync painted flags: units
        /// with UnitTag and Position that are neither Destroyed nor Hidden.
        /// </summary>
        private static IGroup<CombatEntity> groupUnits;

        /// <summary>
        /// Non-allocating result buffers with room for 10 entries. Every overlap query in this
        /// class writes into them, so each query's results must be read before the next query runs.
        /// </summary>
        static Collider[] overlapColliders = new Collider[10];
        static CombatView[] overlapCombatViews = new CombatView[10];
        static ProjectedCombatView[] overlapProjectedViews = new ProjectedCombatView[10];
        /// <summary>
        /// Effect name handed to the projectile area check when a live shockwave segment meets
        /// flying projectiles.
        /// </summary>
        static string fxProjectileHit = "fx_projectile_pop";

        /// <summary>
        /// Ids already examined during the current shockwave call, whether or not they passed. It
        /// stops a unit that overlaps several segments from being checked, and added to the
        /// dictionary, more than once.
        /// </summary>
        static HashSet<int> overlapEntitiesFound = new HashSet<int>();
        /// <summary>
        /// Units that passed every check in the current shockwave call, keyed by combat id.
        /// Prediction mode reads it to set painted flags, and live mode reads it to apply impacts.
        /// Because ids are added to overlapEntitiesFound first, Add never sees a duplicate key.
        /// </summary>
        static Dictionary<int, CombatEntity> overlapEntitiesConfirmed = new Dictionary<int, CombatEntity>();

        /// <summary>
        /// Creates the group on first use only. An Entitas group stays current as entities gain or
        /// lose the matched components, so it does not need rebuilding.
        /// </summary>
        private static void CheckInit()
        {
            if (groupUnits == null)
            {
                groupUnits = Contexts.sharedInstance.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.Position).NoneOf(CombatMatcher.Destroyed, CombatMatcher.Hidden));
            }
        }

        /// <summary>
        /// Sphere-casts along the dash, raised above the ground, against the environment mask. The
        /// outputs are reset first, so a null actionData returns with no collision. actionData is
        /// read only by that null check.
        /// </summary>
        public static void CheckDashData(DataContainerAction actionData, Vector3 posStart, Vector3 posEnd, out bool collision, out float collisionRange, out Vector3 posCollisionHit, out Vector3 posCollisionPath)
        {
            collision = false;
            collisionRange = 0f;
            posCollisionHit = new Vector3();
            posCollisionPath = new Vector3();

            if (actionData == null)
                return;

            // Clamped so the sphere radius is at least 1, even when the setting is smaller or
            // zero.
            float maintainRadius = Mathf.Max(1f, DataShortcuts.sim.meleeCollisionRadius);
            // Lifts the cast by 3 plus the radius so the sphere starts above the ground. For
            // example, a radius of 1.5 gives an origin 4.5 units above posStart.
            Vector3 maintainOffset = Vector3.up * (3f + maintainRadius);

            Vector3 maintainVectorOrigin = posEnd - posStart;
            Vector3 maintainVectorProjected = UtilityVector3.Flatten(posEnd) - UtilityVector3.Flatten(posStart);
            float maintainLength = maintainVectorOrigin.magnitude;
            float maintainLengthProjected = maintainVectorProjected.magnitude;
            // Direction and length come from the unlifted start-to-end vector, so the cast runs
            // parallel to the dash at the lifted height. A zero-length dash gives a zero direction
            // and zero cast distance.
            Vector3 maintainDirection = maintainVectorOrigin.normalized;
            Ray ray = new Ray(posStart + maintainOffset, maintainDirection);

            collision = Physics.SphereCast(ray, maintainRadius, out RaycastHit maintainHit, maintainLength, LayerMasks.environmentMask);

            if (collision)
            {
                Debug.DrawLine(ray.origin, maintainHit.point, Color.yellow);
                Debug.DrawLine(maintainHit.point, ray.origin + ray.direction * maintainLength, Color.red);
                // The range is measured from the lifted ray origin, not from posStart, so it is
                // the distance travelled along the raised cast.
                collisionRange = Vector3.Distance(ray.origin, maintainHit.point);
                posCollisionHit = maintainHit.point;
                // Projects the hit point back onto the unlifted dash segment, giving the place
                // along the path that lies nearest the obstruction.
                posCollisionPath = VectorMath.ClosestPointOnSegment(posStart, posEnd, posCollisionHit);
            }
            else
                Debug.DrawLine(ray.origin, ray.origin + ray.direction * maintainLength, Color.green);
        }

        public static void CheckOverlapsWithShockwave(CombatEntity unitCombatOwner, Vector3 positionRootStart, Vector3 positionRootEnd, DataContainerEquipmentShockwave shockwave, AnimationCurve timeRemapCurve, float actionTimeNormalized, bool predictionMode = false, bool registerHits = false, ActionEntity actionExecuted = null)
        {
            // Cleared before the guard below, so an early return still leaves both collections
            // empty rather than holding the previous call's results.
            overlapEntitiesFound.Clear();
            overlapEntitiesConfirmed.Clear();

            if (shockwave == null || unitCombatOwner == null || !unitCombatOwner.hasCombatView)
                return;

            int unitCombatIDOwner = unitCombatOwner.id.id;
            DataContainerEquipmentShockwave maintainShockwave = shockwave;
            float maintainActionTimeNormalized = actionTimeNormalized;
            // Faces from root start to root end. It rotates each point's local positionFrom into
            // world space and gives the radial travel directions.
            Quaternion maintainRotation = Quaternion.LookRotation((positionRootEnd - positionRootStart).normalized);

            // Ids the action already hit during movement. Live queries skip them, and new victims
            // are added after hits are applied. When the action has no such component the set
            // stays null and is never read.
            bool includeMovementContacts = actionExecuted != null && actionExecuted.hasMovementMeleeContacts;
            HashSet<int> unitContacts = includeMovementContacts ? actionExecuted.movementMeleeContacts.combatIDs : null;

            // The trail is rebuilt on every call. The ribbon lists are filled only in prediction
            // mode, so they are cleared only there.
            shockwaveTrail.Clear();
            if (predictionMode)
            {
                shockwavePointsIn.Clear();
                shockwavePointsMid.Clear();
                shockwavePointsOut.Clear();
                shockwaveColors.Clear();
            }

            DataContainerSettingsAnimation animSettings = DataShortcuts.anim;
            // Both ends are raised by the same animation offset, so the points and hitboxes sit at
            // that height above the root path.
            Vector3 heightOffset = new Vector3(0f, animSettings.meleeShockwaveHeightOffset, 0f);
            positionRootStart += heightOffset;
            positionRootEnd += heightOffset;

            // Half the hitbox depth is the half-width of the preview ribbon and the trail
            // thickness. For example, depth 4 and rounding 0.5 give halfDepth 2, totalDepth 2 and
            // halfRounded 1.
            float maintainHalfDepth = maintainShockwave.hitboxDepth * 0.5f;
            float maintainTotalDepth = maintainShockwave.hitboxDepth * maintainShockwave.hitboxRounding;
            float maintainHalfRounded = maintainTotalDepth * 0.5f;

            float length = Vector3.Distance(positionRootStart, positionRootEnd);
            Vector3 movementDirection = (positionRootEnd - positionRootStart).normalized;
            int countPoints = maintainShockwave.points.Count;
            // With fewer than two points the loop body never runs, active stays false, and the VFX
            // and UI are cleared.
            int countSegments = countPoints - 1;
            bool active = false;
            string projectileImpactFXName = fxProjectileHit;

            List<CombatEntity> projectilesFlying = null;

            bool projectileCollision = DataShortcuts.sim.meleeProjectileCollision;
            if (projectileCollision)
            {
                projectilesFlying = CombatUtilities.GetProjectilesFlying();
            }

            // Each iteration handles the segment from point ShockIndex-1 to point ShockIndex. Both
            // ends are recomputed every pass rather than carried over.
            for (int ShockIndex = 1; ShockIndex < countPoints; ShockIndex++)
            {
                DataBlockShockwavePoint maintainPoint = maintainShockwave.points[ShockIndex];
                DataBlockShockwavePoint shockwavePointPrev = maintainShockwave.points[ShockIndex - 1];
                // A segment is live while the action time lies within its end point's lifetime,
                // bounds included. Only the end point's lifetime decides this.
                bool pointInactive = maintainActionTimeNormalized < maintainPoint.lifetime.x;
                bool pointFinished = maintainActionTimeNormalized > maintainPoint.lifetime.y;
                bool pointLive = !pointInactive && !pointFinished;
                if (pointLive)
                {
                    active = true;
                }

                // Calculate timing and base position for the current point

                float pointElapsedTimeCurrent = Mathf.Max(0f, maintainActionTimeNormalized - maintainPoint.lifetime.x);
                // Despite its name, this holds the point's lifetime duration (end minus start). It
                // is used below as timeDuration.
                float pointNormalizedTimeCurrent = maintainPoint.lifetime.y - maintainPoint.lifetime.x;
                // The remap curve is evaluated at the point's spawn time, not the current time.
                // The base position therefore stays fixed where the point was born; with a
                // straight-line curve and lifetime.x 0.25, it sits a quarter of the way from start
                // to end.
                float pointTimeRemappedCurrent = timeRemapCurve.Evaluate(maintainPoint.lifetime.x);
                Vector3 pointPositionBaseCurrent = Vector3.Lerp(positionRootStart, positionRootEnd, pointTimeRemappedCurrent);
                Vector3 pointPositionStartTransformedCurrent = UtilityVector3.TransformLocalToWorld(maintainPoint.positionFrom, pointPositionBaseCurrent, maintainRotation);

                // Calculate local damping along forward and radial axes

                float pointDampingDistanceForwardCurrent = UtilityMath.GetDampedTravelDistance(maintainPoint.velocityForward + maintainShockwave.velocityForward, maintainShockwave.dampingForward, pointElapsedTimeCurrent);
                // Forward and radial travel grow with time since spawn. The point's own velocities
                // are added to the shockwave's, and the shockwave's damping values apply.
                float pointDampingDistanceRadialCurrent = UtilityMath.GetDampedTravelDistance(maintainPoint.velocityRadial + maintainShockwave.velocityRadial, maintainShockwave.dampingRadial, pointElapsedTimeCurrent);
                // Radial travel follows the rotated direction of the point's local offset. A zero
                // positionFrom gives no radial movement.
                Vector3 pointPositionCurrentFlatDirection = maintainRotation * maintainPoint.positionFrom.normalized;
                Vector3 pointPositionCurrent = pointPositionStartTransformedCurrent + movementDirection * pointDampingDistanceForwardCurrent + pointPositionCurrentFlatDirection * pointDampingDistanceRadialCurrent;
                
                // Calculate timing and base position for the previous point

                float pointTimePrev = maintainActionTimeNormalized;
                float pointDurationPrev = shockwavePointPrev.lifetime.y - shockwavePointPrev.lifetime.x;
                // The previous point goes through the same spawn-time placement and damped travel
                // as the current one, using its own lifetime start.
                float pointElapsedTimePrev = Mathf.Max(0f, maintainActionTimeNormalized - shockwavePointPrev.lifetime.x);
                float pointTimeRemapped = timeRemapCurve.Evaluate(shockwavePointPrev.lifetime.x);
                Vector3 pointPositionBasePrev = Vector3.Lerp(positionRootStart, positionRootEnd, pointTimeRemapped);
                Vector3 pointPositionStartTransformedPrev = UtilityVector3.TransformLocalToWorld(shockwavePointPrev.positionFrom, pointPositionBasePrev, maintainRotation);

                // Calculate local damping along forward and radial axes

                float pointDampingDistanceForwardPrev = UtilityMath.GetDampedTravelDistance(shockwavePointPrev.velocityForward + maintainShockwave.velocityForward, maintainShockwave.dampingForward, pointElapsedTimePrev);
                float pointDampingDistanceRadialPrev = UtilityMath.GetDampedTravelDistance(shockwavePointPrev.velocityRadial + maintainShockwave.velocityRadial, maintainShockwave.dampingRadial, pointElapsedTimePrev);
                Vector3 pointPositionPrevFlatDirection = maintainRotation * shockwavePointPrev.positionFrom.normalized;
                Vector3 pointPositionPrev = pointPositionStartTransformedPrev + movementDirection * pointDampingDistanceForwardPrev + pointPositionPrevFlatDirection * pointDampingDistanceRadialPrev;
                
                Vector3 hitboxCenter = (pointPositionCurrent + pointPositionPrev) * 0.5f;

                // Altitude and scale handling for the rectangle

                Vector3 boxPositionDiff = pointPositionCurrent - pointPositionPrev;
                Vector3 boxLocalDirection = boxPositionDiff.normalized;
                float boxLocalLength = boxPositionDiff.magnitude;
                // The side axis lies horizontal and across the segment, and extendRight picks
                // which side. A segment pointing straight up gives a zero vector here.
                Vector3 rightDirectionCross = Vector3.Cross(boxLocalDirection, Vector3.up).normalized;
                Vector3 rightDirection = maintainShockwave.extendRight ? rightDirectionCross : -rightDirectionCross;
                // Offsets the ribbon's inner and outer edges from the segment's centre line.
                Vector3 rightHalfSigned = rightDirection * maintainHalfDepth;

                float pointElapsedTimeScaleValueCurrent = 1f;
                float pointElapsedTimeScaleValuePrev = 1f;
                float pointOpacityScale = 1f;
                // The current-end scale starts at 1 on spawn and falls to 0 after hitboxScaleTime.
                // The previous-end scale stays 0 until the final stretch of the lifetime, then
                // rises to 1. Opacity is 1 minus their clamped sum. With scale time 0.1, duration
                // 0.5 and fadeout 0.1: elapsed 0.05 gives 0.5, 0 and opacity 0.5; elapsed 0.2
                // gives opacity 1; elapsed 0.45 gives a previous-end scale of 1 and opacity 0.
                if ((predictionMode || pointLive) && maintainShockwave.hitboxScaleTime > 0f)
                {
                    float timeElapsedSpawn = pointElapsedTimeCurrent;
                    float timeDuration = pointNormalizedTimeCurrent;
                    pointElapsedTimeScaleValueCurrent = Mathf.Clamp01(1f - timeElapsedSpawn / maintainShockwave.hitboxScaleTime);
                    pointElapsedTimeScaleValuePrev = Mathf.Clamp01(1f + (timeElapsedSpawn - timeDuration + Mathf.Clamp01(maintainShockwave.hitboxFadeoutTime)) / maintainShockwave.hitboxScaleTime);
                    pointOpacityScale = 1f - Mathf.Clamp01(pointElapsedTimeScaleValueCurrent + pointElapsedTimeScaleValuePrev);
                }

                if (ShockIndex == 0)
                {
                    shockwaveTrail.Add(new ReplayKeyframeTrailPoint()
                    {
                        timeStart = shockwavePointPrev.lifetime.x,
                        timeEnd = shockwavePointPrev.lifetime.y,
                        color = Color.white.WithAlpha(1f),
                        normal = boxLocalDirection,
                        perlinDirection = pointPositionCurrentFlatDirection,
                        position = pointPositionPrev,
                        tangent = pointPositionCurrentFlatDirection,
                        texcoord = 0,
                        thickness = maintainHalfDepth
                    });
                }

                // Fraction of the way along the shockwave. With 5 points there are 4 segments, so
                // index 2 maps to 0.5 and the last point to 1.
                float trailIndexNormalized = (float)ShockIndex / (float)countSegments;
                // One trail point per segment end, carrying that point's lifetime so the VFX
                // manager can show each part over its own time window.
                shockwaveTrail.Add(new ReplayKeyframeTrailPoint()
                {
                    timeStart = maintainPoint.lifetime.x,
                    timeEnd = maintainPoint.lifetime.y,
                    color = Color.white.WithAlpha(1f),
                    normal = boxLocalDirection,
                    perlinDirection = pointPositionCurrentFlatDirection,
                    position = pointPositionCurrent,
                    tangent = Vector3.up,
                    texcoord = trailIndexNormalized,
                    thickness = maintainHalfDepth
                });

                if (predictionMode)
                {
                    // The first segment also adds its start point with zero alpha, so the ribbon
                    // lists end up with one entry per shockwave point and begin transparent.
                    if (ShockIndex == 1)
                    {
                        shockwavePointsIn.Add(pointPositionPrev - rightHalfSigned);
                        shockwavePointsMid.Add(pointPositionPrev);
                        shockwavePointsOut.Add(pointPositionPrev + rightHalfSigned);
                        shockwaveColors.Add(new Color(1f, 1f, 1f, 0f));
                    }

                    shockwavePointsIn.Add(pointPositionCurrent - rightHalfSigned);
                    shockwavePointsMid.Add(pointPositionCurrent);
                    shockwavePointsOut.Add(pointPositionCurrent + rightHalfSigned);

                    // The final point always gets zero alpha so the ribbon fades out at its tail.
                    // Inner points use the segment's opacity.
                    if (ShockIndex != countSegments)
                    {
                        shockwaveColors.Add(new Color(1f, 1f, 1f, pointOpacityScale));
                    }
                    else
                    {
                        shockwaveColors.Add(new Color(1f, 1f, 1f, 0f));
                    }
                }

                // A segment that has shrunk or faded to zero opacity cannot hit, even while it is
                // live.
                bool shouldHit = pointLive && registerHits && pointOpacityScale > 0f;

                if (shouldHit)
                {
                    // Passed as restrictToActiveUnits, so shockwave victims must pass the
                    // unit-activity check.
                    bool triggerOnTouchForbidden = true;

                    // Box extents shrink with opacity. For example, a segment length of 3,
                    // totalDepth 2 and opacity 1 give a depth value of 2.5, and the width is
                    // halfDepth times opacity times hitboxCollisionScale.
                    float boxHeightPadding = maintainHalfDepth * pointOpacityScale;
                    float boxDepth = (boxLocalLength + maintainTotalDepth * pointOpacityScale) * 0.5f;
                    float boxWidth = boxHeightPadding * maintainShockwave.hitboxCollisionScale;

                    Vector3 hitboxCenterAdjusted = hitboxCenter;
                    // Slides the centre toward the previous end while the segment is spawning, and
                    // toward the current end while it fades out. When both scales are 0 it stays
                    // at the midpoint.
                    hitboxCenterAdjusted = Vector3.Lerp(hitboxCenterAdjusted, pointPositionPrev - boxLocalDirection * maintainHalfRounded, pointElapsedTimeScaleValueCurrent);
                    hitboxCenterAdjusted = Vector3.Lerp(hitboxCenterAdjusted, pointPositionCurrent + boxLocalDirection * maintainHalfRounded, pointElapsedTimeScaleValuePrev);
                    Vector3 boxSize = new Vector3(boxWidth, boxWidth, boxDepth);
                    Quaternion boxRotation = Quaternion.LookRotation(boxLocalDirection, Vector3.up);

                    DebugExtensions.DrawCube(hitboxCenterAdjusted, boxLocalDirection, Vector3.up, rightDirection, boxSize, Color.cyan);

                    // Prediction queries the simulation proxy layer and passes no contact set, so
                    // earlier movement contacts are not excluded from the preview.
                    if (predictionMode)
                    {
                        int overlapCount = PhysicsService.CheckOverlapBoxNonAlloc<ProjectedCombatView>(LayerMasks.simulationProxyMask, hitboxCenterAdjusted, boxSize, boxRotation, overlapColliders, overlapProjectedViews);

                        if (overlapCount > 0)
                        {
                            for (int c = 0; c < overlapCount; c++)
                            {
                                ProjectedCombatView view = overlapProjectedViews[c];
                                if (view != null)
                                {
                                    VerifyMeleeHit(view.unitCombatID, unitCombatIDOwner, triggerOnTouchForbidden, false, null); ;
                                }
                            }
                        }
                    }
                    else
                    { 
                        // Live queries the beam layer and skips units already recorded as movement
                        // contacts of the executed action.
                        int overlapCount = PhysicsService.CheckOverlapBoxNonAlloc<CombatView>(LayerMasks.beamMask, hitboxCenterAdjusted, boxSize, boxRotation, overlapColliders, overlapCombatViews);
                        if (overlapCount > 0)
                        {
                            for (int c = 0; c < overlapCount; c++)
                            {
                                CombatView view = overlapCombatViews[c];
                                if (view != null)
                                {
                                    VerifyMeleeHit(view.unitCombatID, unitCombatIDOwner, triggerOnTouchForbidden, includeMovementContacts, unitContacts);
                                }
                            }
                        }

                        // Props inside the box receive an impact at their closest point, pushed
                        // horizontally away from the box centre, with fixed values of 1.
                        int collisionsPropsCount = PhysicsService.CheckOverlapBoxNonAlloc(LayerMasks.propMask, hitboxCenterAdjusted, boxSize, boxRotation, overlapColliders);
                        if (collisionsPropsCount > 0)
                        {
                            for (int i = 0; i < collisionsPropsCount; i++)
                            {
                                Collider collider = overlapColliders[i];
                                int colliderID = collider.GetInstanceID();

                                Vector3 colliderPoint = collider.ClosestPoint(hitboxCenterAdjusted);
                                Vector3 direction = UtilityVector3.GetDirectionFlat(hitboxCenterAdjusted, colliderPoint);

                                AreaManager.OnPropImpactFromProjectile(colliderID, colliderPoint, direction, 1f, 1f);
                            }
                        }

                        // The box's largest dimension is used as the size of the area check
                        // against flying projectiles.
                        float maxDimension = Mathf.Max(Mathf.Max(boxSize.x, boxSize.y), boxSize.z);

                        if (projectileCollision)
                        {
                            OverlapUtility.OnAreaOfEffectAgainstProjectiles(hitboxCenterAdjusted, maxDimension, projectilesFlying, projectileImpactFXName);
                        }
                    }
                }
            }

            if (predictionMode)
            {
                CheckInit();

                // Only units whose painted flag must change get updated and a popup. A confirmed
                // unit becomes painted; every other unit is unpainted. Confirmation happens only
                // with registerHits set, so a prediction call without it unpaints every unit.
                foreach (var unitCombat in groupUnits)
                {
                    bool paintedDesired = overlapEntitiesConfirmed.ContainsKey(unitCombat.id.id);
                    bool paintedActual = unitCombat.isPainted;

                    if (paintedActual == paintedDesired)
                        continue;

                    unitCombat.isPainted = paintedDesired;

                    if (paintedDesired)
                    {
                        CIViewCombatPopups.AddPopup("hm_melee", true, null, unitCombat.projectedPosition.v, false);
                    }
                    else
                    {
                        CIViewCombatPopups.AddPopup("vision_exit", true, null, unitCombat.projectedPosition.v, false);
                    }
                }

                // The preview ribbon is sent only while a segment is live; otherwise the melee
                // paint UI is ended.
                if (active)
                {
                    WorldUICombat.OnPaintedMeleeChange(shockwavePointsIn, shockwavePointsMid, shockwavePointsOut, shockwaveColors);
                }
                else
                {
                    WorldUICombat.OnPaintedMeleeEnd();
                }

                // Only a manager of the UnitVFXManager type gets trail updates; any other manager
                // type is left untouched. The final true marks this as a prediction update.
                UnitVFXManagerBase vfxManagerBase = unitCombatOwner.combatView.view.visualManager.GetVFXManager();
                if (vfxManagerBase != null)
                {
                    if (vfxManagerBase is UnitVFXManager vfxManager)
                    {
                        if (active)
                        {
                            vfxManager.OnMeleeShockwaveUpdate(shockwave.visualPresetKey, shockwaveTrail, 1f, actionTimeNormalized, true);
                        }
                        else
                        {
                            vfxManager.OnMeleeShockwaveClear();
                        }
                    }
                }
            }
            else
            {
                if (registerHits)
                {
                    // Each confirmed victim is hit at most once per call, because of
                    // overlapEntitiesFound. Recording victims in the contact set keeps later calls
                    // for the same action from hitting them again.
                    foreach (var kvp in overlapEntitiesConfirmed)
                    {
                        int unitCombatIDVictim = kvp.Key;
                        CombatEntity unitCombatVictim = kvp.Value;

                        Vector3 relativeDirection = (unitCombatVictim.position.v - unitCombatOwner.position.v).normalized;
                        Vector3 relativeDirectionProjected = UtilityVector3.FlattenAndNormalize(relativeDirection);
                        Vector3 positionHitVirtual = UnitUtilities.GetCenterPoint(unitCombatVictim);
                        AssetPoolUtility.ActivateInstance("fx_mech_melee_impact", positionHitVirtual, relativeDirectionProjected);

                        Debug.DrawLine(positionHitVirtual, positionHitVirtual + Vector3.up * 6f, Color.red, 1f);

                        ActionUtility.OnMeleeImpact(actionExecuted, unitCombatOwner, unitCombatVictim, positionHitVirtual, relativeDirection);

                        if (includeMovementContacts)
                        {
                            if (!unitContacts.Contains(unitCombatIDVictim))
                            {
                                unitContacts.Add(unitCombatIDVictim);
                            }
                        }
                    }

                    // Writes the set back through Replace so Entitas sees the component change.
                    // includeMovementContacts already implies that actionExecuted is not null.
                    if (actionExecuted != null && includeMovementContacts)
                    {
                        actionExecuted.ReplaceMovementMeleeContacts(unitContacts);
                    }
                }

                UnitVFXManagerBase vfxManagerBase = unitCombatOwner.combatView.view.visualManager.GetVFXManager();
                if (vfxManagerBase != null)
                {
                    if (vfxManagerBase is UnitVFXManager vfxManager)
                    {
                        if (active)
                        {
                            vfxManager.OnMeleeShockwaveUpdate(shockwave.visualPresetKey, shockwaveTrail, 1f, actionTimeNormalized, false);
                        }
                        else
                        {
                            vfxManager.OnMeleeShockwaveClear();
                        }
                    }
                }
            }
        }

        static List<Vector3> shockwavePointsIn = new List<Vector3>();
        static List<Vector3> shockwavePointsMid = new List<Vector3>();
        static List<Vector3> shockwavePointsOut = new List<Vector3>();
        static List<Color> shockwaveColors = new List<Color>();

        static List<ReplayKeyframeTrailPoint> shockwaveTrail = new List<ReplayKeyframeTrailPoint>();

        /// <summary>
        /// Each playback frame, builds a melee box from the melee transform or the unit centre and
        /// tests it for overlap. If that finds no impact, it sweeps the box from the last frame's
        /// position to catch targets passed in between.
        /// </summary>
        public static void ProcessPlaybackOverlaps(CombatEntity unitCombat, ActionEntity action, bool meleeTransformUsed, Transform meleeTransform)
        {
            DataContainerSettingsAnimation animSettings = DataShortcuts.anim;

            int unitCombatIDOwner = unitCombat.id.id;

            // Precedence for size and offset: the animation fallback, then the action's own
            // collision data, then the global overrides, which win when enabled.
            Vector3 overlapCubeSize = animSettings.meleeCollisionSizeFallback;
            Vector3 overlapCubeCenterOffset = animSettings.meleeCollisionOffsetFallback;
            if (action.hasMovementMeleeCollision)
            {
                MovementMeleeCollision actionData = action.movementMeleeCollision;
                overlapCubeSize = actionData.size;
                overlapCubeCenterOffset = actionData.offset;
            }

            if (animSettings.meleeCollisionSizeOverride)
            {
                overlapCubeSize = animSettings.meleeCollisionSize;
            }
            if (animSettings.meleeCollisionOffsetOverride)
            {
                overlapCubeCenterOffset = animSettings.meleeCollisionOffset;
            }

            Vector3 overlapCubeSizeOrigin = overlapCubeSize;
            Vector3 overlapCubeHalfSize = overlapCubeSizeOrigin * 0.5f;

            Vector3 overlapCubeCenter = meleeTransformUsed ? meleeTransform.position : UnitUtilities.GetCenterPoint(unitCombat);
            Vector3 overlapCubeCenterUsed = unitCombat.position.v;
            Quaternion overlapCubeRotation = Quaternion.identity;
            Vector3 overlapCubeScale = Vector3.one;
            Vector3 directionUsed = Vector3.up;
            Vector3 directionSidewaysUsed = Vector3.right;
            Vector3 directionVerticalUsed = Vector3.up;

            if (meleeTransformUsed)
            {
                // The offset is taken in the melee transform's local space, so its rotation and
                // scale apply. Without a transform, the offset is rotated by the unit's rotation
                // around its centre point.
                overlapCubeCenter = meleeTransform.TransformPoint(overlapCubeCenterOffset);
            }
            else
            {
                Quaternion unitRotation = unitCombat.rotation.q;
                overlapCubeCenter = overlapCubeCenter + unitRotation * overlapCubeCenterOffset;
            }

            Vector3 overlapCubeCenterLast = unitCombat.position.v;

            if (meleeTransformUsed)
            {
                // The last position is read before it is overwritten with this frame's. On the
                // first frame it equals the current centre, so no stretching or sweep distance
                // results.
                overlapCubeCenterLast = action.hasMovementMeleeTransformPositionLast ? action.movementMeleeTransformPositionLast.v : overlapCubeCenter;
                action.ReplaceMovementMeleeTransformPositionLast(overlapCubeCenter);
            }
            else
            {
                // Without a transform, the last centre is the unit's previous position plus its
                // centre offset.
                overlapCubeCenterLast = unitCombat.hasPreviousPosition ? unitCombat.previousPosition.v + UnitUtilities.GetCenterOffset(unitCombat) : overlapCubeCenter;
            }

            bool doInterpolation = animSettings.meleeCollisionInterpolation;

            // Identical positions would give a zero motion direction for LookRotation, so the
            // static box is used instead.
            if (overlapCubeCenterLast == overlapCubeCenter)
            {
                doInterpolation = false;
            }

            if (doInterpolation)
            {
                Vector3 positionDiff = overlapCubeCenter - overlapCubeCenterLast;
                float overlapCubeZZ = positionDiff.magnitude;
                // Stretches the box along the motion. For example, a z half-size of 1 and a move
                // of 2 give 1 + 1 = 2, with the centre placed at the midpoint of the move.
                float overlapCubeSizeReposition = overlapCubeHalfSize.z + overlapCubeZZ * 0.5f;

                directionUsed = positionDiff.normalized;
                overlapCubeRotation = Quaternion.LookRotation(directionUsed, Vector3.up);
                directionVerticalUsed = overlapCubeRotation * Vector3.up;
                directionSidewaysUsed = overlapCubeRotation * Vector3.right;

                // The x and y half extents are carried into the box size here.
                overlapCubeSize = new Vector3(overlapCubeHalfSize.x, overlapCubeHalfSize.y, overlapCubeSizeReposition);

                overlapCubeCenterUsed = overlapCubeCenter - positionDiff * 0.5f;
            }
            else
            {
                // The static box is oriented by the melee transform's axes, or by the unit's
                // primary target direction with world up.
                directionUsed = meleeTransformUsed ? meleeTransform.forward : unitCombat.directionTargetPrimary.v;
                directionVerticalUsed = meleeTransformUsed ? meleeTransform.up : Vector3.up;
                directionSidewaysUsed = meleeTransformUsed ? meleeTransform.right : Vector3.Cross(directionVerticalUsed, directionUsed);
                overlapCubeSize = overlapCubeSizeOrigin;
                overlapCubeCenterUsed = overlapCubeCenter;
                overlapCubeRotation = Quaternion.LookRotation(directionUsed, Vector3.up);
            }

            if (animSettings.meleeCollisionVisualization)
                DebugExtensions.DrawCube(overlapCubeCenterUsed, directionUsed, directionVerticalUsed, directionSidewaysUsed, overlapCubeSize, Color.yellow);

            // The resulting views fill overlapCombatViews, which the three-argument VerifyMeleeHit
            // reads up to overlapCount.
            int overlapCount = PhysicsService.CheckOverlapBoxNonAlloc<CombatView>(LayerMasks.impactTriggersMask, overlapCubeCenterUsed, overlapCubeSize, overlapCubeRotation, overlapColliders, overlapCombatViews);

            bool eventHappened = false;
            if (overlapCount > 0)
            {
                eventHappened = VerifyMeleeHit(overlapCount, unitCombat, action);
            }

            // An impact from the direct overlap skips the sweep for this frame.
            if (eventHappened)
                return;

            Vector3 directionDifference = overlapCubeCenter - overlapCubeCenterLast;
            float directionDifferenceMagnitude = Vector3.Distance(overlapCubeCenter, overlapCubeCenterLast);

            directionDifference = directionDifference.normalized;
            // The sweep uses half extents enlarged by 10 percent and runs from the last centre
            // toward the current one over the distance moved between frames.
            overlapCubeHalfSize *= 1.1f;

            if (animSettings.meleeCollisionVisualization)
                DebugExtensions.DrawCube(overlapCubeCenter, directionDifference, directionVerticalUsed, directionSidewaysUsed, new Vector3(overlapCubeHalfSize.x, overlapCubeHalfSize.y, overlapCubeHalfSize.z * directionDifferenceMagnitude), Color.cyan);

            overlapCount = PhysicsService.BoxCastNonAlloc<CombatView>(LayerMasks.impactTriggersMask, overlapCubeCenterLast, directionDifference, overlapCubeHalfSize, overlapCubeRotation, directionDifferenceMagnitude, overlapCombatViews);

            eventHappened = VerifyMeleeHit(overlapCount, unitCombat, action);
        }

        /// <summary>
        /// Filters one overlapping unit for the shockwave path. The id is marked as found before
        /// the entity lookups, so a unit that fails a later check is not retried during the same
        /// call. A unit passes only if it is not the owner, is unseen, is not an excluded contact,
        /// has a live combat entity with a linked persistent entity, and, when restricted, counts
        /// as active.
        /// </summary>
        private static void VerifyMeleeHit(int unitCombatIDVictim, int unitCombatIDOwner, bool restrictToActiveUnits, bool overlapEntitiesDamagedCheck, HashSet<int> overlapEntitiesDamaged)
        {
            if (unitCombatIDVictim == unitCombatIDOwner)
                return;

            if (overlapEntitiesFound.Contains(unitCombatIDVictim))
                return;

            if (overlapEntitiesDamagedCheck)
            {
                if (overlapEntitiesDamaged.Contains(unitCombatIDVictim))
                    return;
            }

            overlapEntitiesFound.Add(unitCombatIDVictim);

            CombatEntity victimCombat = IDUtility.GetCombatEntity(unitCombatIDVictim);
            if (victimCombat == null || victimCombat.isDestroyed)
                return;

            PersistentEntity victimPersistent = IDUtility.GetLinkedPersistentEntity(victimCombat);
            if (victimPersistent == null)
                return;

            if (restrictToActiveUnits && !ScenarioUtility.IsUnitActive(victimPersistent, victimCombat, true, true, true))
                return;

            overlapEntitiesConfirmed.Add(unitCombatIDVictim, victimCombat);
        }

        /// <summary>
        /// Applies impacts for the first overlapCount entries of overlapCombatViews from the latest
        /// query. It returns false without checking anything if the action has no contacts
        /// component. The return value is true if at least one impact was applied.
        /// </summary>
        private static bool VerifyMeleeHit(int overlapCount, CombatEntity unitCombat, ActionEntity action)
        {
            int unitCombatIDOwner = unitCombat.id.id;
            bool damageOnFriendlies = DataShortcuts.sim.meleeDamageOnFriendlies;
            bool damageOnPilotsMissing = DataShortcuts.sim.meleeDamageOnPilotsMissing;
            bool damageOnPilotsKnockedOut = DataShortcuts.sim.meleeDamageOnPilotsKnockedOut;

            bool impactHappened = false;

            if (action == null || !action.hasMovementMeleeContacts)
                return false;

            HashSet<int> contacts = action.movementMeleeContacts.combatIDs;

            for (int c = 0; c < overlapCount; c++)
            {
                CombatView view = overlapCombatViews[c];
                if (view == null)
                    continue;

                int unitCombatIDVictim = view.unitCombatID;
                if (unitCombatIDVictim == unitCombatIDOwner || contacts.Contains(unitCombatIDVictim))
                    continue;

                // The victim joins the contact set before the validity checks, so a unit rejected
                // once (friendly, inactive, missing its entity) is never reconsidered for the rest
                // of the action. The set is changed in place.
                contacts.Add(unitCombatIDVictim);

                CombatEntity unitCombatVictim = view.GetLinkedCombatEntity();
                if (unitCombatVictim == null || unitCombatVictim.isDestroyed)
                    continue;

                PersistentEntity unitPersistentVictim = IDUtility.GetLinkedPersistentEntity(unitCombatVictim);
                if (unitPersistentVictim == null)
                    continue;

                // Friendly units are skipped unless melee friendly fire is enabled in the
                // simulation settings.
                if (CombatUIUtility.IsUnitFriendly(unitPersistentVictim) && !damageOnFriendlies)
                    continue;

                // The active check honours the settings that allow hitting units with missing or
                // knocked-out pilots.
                if (!ScenarioUtility.IsUnitActive(unitPersistentVictim, unitCombatVictim, true, damageOnPilotsMissing, damageOnPilotsKnockedOut))
                    continue;

                // The attacker-to-victim direction is passed in full to the impact handler. Its
                // flattened form orients the impact effect at the victim's centre.
                Vector3 relativeDirection = (unitCombatVictim.position.v - unitCombat.position.v).normalized;
                Vector3 relativeDirectionProjected = UtilityVector3.FlattenAndNormalize(relativeDirection);
                Vector3 positionHitVirtual = UnitUtilities.GetCenterPoint(unitCombatVictim);

                AssetPoolUtility.ActivateInstance("fx_mech_melee_impact", positionHitVirtual, relativeDirectionProjected);

                Debug.DrawLine(positionHitVirtual, positionHitVirtual + Vector3.up * 6f, Color.yellow, 1f);

                ActionUtility.OnMeleeImpact(action, unitCombat, unitCombatVictim, positionHitVirtual, relativeDirection);
                impactHappened = true;
            }

            return impactHappened;
        }
    }
}
