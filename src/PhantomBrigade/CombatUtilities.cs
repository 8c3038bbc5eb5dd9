/*
 * Builds combat-side values from Entitas entities: damage events, unit stability, unit transforms
 * at a given time, and where an action is aiming at a given moment. Targeting runs as a chain.
 * UpdateTargetPointFinal calls GetTargetPointFinal, which resolves the owner's transform through
 * GetUnitTransformAtTime. It then applies a per-part turn-rate limit and writes the result back to
 * the action. Stability and shielding checks read equipment parts and current or upcoming actions.
 * Several helpers read shared settings through DataShortcuts. Flying projectiles come from a
 * lazily built group that is copied into one shared static list.
 */
using System.Collections.Generic;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;
using PhantomBrigade.Action.Components;

namespace PhantomBrigade
{
    public static class CombatUtilities
    {
        /// <summary>
        /// Created on the first GetProjectilesFlying call and reused afterwards; static, so it
        /// stays tied to whichever combat context existed at that time.
        /// </summary>
        static Entitas.IGroup<CombatEntity> groupProjectilesFlying;
		
        /// <summary>
        /// The damage event entity is always created and returned. It only gets an
        /// EventTargetEntity when the ID resolves to a unit-tagged entity, so callers can receive
        /// an event with no target.
        /// </summary>
        public static CombatEntity CreateDamageEvent(DamageEventGroup group, int unitCombatIDTarget)
        {
            CombatContext contextCombat = Contexts.sharedInstance.combat;
            CombatEntity eventDamage = contextCombat.CreateEntity();
            eventDamage.isDamageEvent = true;
            eventDamage.AddDamageGroup(group);

            CombatEntity entityTarget = IDUtility.GetCombatEntity(unitCombatIDTarget);
            if (entityTarget != null && entityTarget.isUnitTag)
            {
                bool redirectToParent = false;
                CombatEntity entityTargetEarly = null;

                // A unit that forwards damage sends the event to its receiver instead, but only if
                // that receiver has a linked persistent entity; otherwise the original unit stays
                // the target.
                if (entityTarget.hasUnitCompositeDamageSender)
                {
                    CombatEntity entityTargetComposite = IDUtility.GetCombatEntity(entityTarget.unitCompositeDamageSender.combatIDReceiver);
                    if (IDUtility.GetLinkedPersistentEntity(entityTargetComposite) != null && entityTargetComposite != null)
                    {
                        redirectToParent = true;
                        entityTargetEarly = entityTarget;
                        entityTarget = entityTargetComposite;
                    }
                }

                if (DataShortcuts.sim.logCombatDamage)
                {
                    PersistentEntity unitTarget = IDUtility.GetLinkedPersistentEntity(entityTarget);
                    if (redirectToParent)
                    {
                        PersistentEntity unitTargetEarly = IDUtility.GetLinkedPersistentEntity(entityTargetEarly);
                        Debug.Log($"Creating DE {eventDamage.ToLog()} ({group}) targeting unit: {unitTarget.ToLog()} / {entityTarget.ToLog()}\n" + 
                                  $"- Redirected from: {unitTargetEarly.ToLog()} / {entityTargetEarly.ToLog()}");
                    }
                    else
                    {
                        Debug.Log($"Creating DE {eventDamage.ToLog()} ({group}) targeting unit: {unitTarget.ToLog()} / {entityTarget.ToLog()}");
                    }
                }

                // Uses the possibly redirected entity, so the damage lands on the composite
                // receiver rather than the unit that was hit.
                eventDamage.AddEventTargetEntity(entityTarget.id.id);
            }

            return eventDamage;
        }

        /// <summary>
        /// The same static list object is returned on every call and refilled by the group, so a
        /// caller holding it across calls will see later contents.
        /// </summary>
        public static List<CombatEntity> GetProjectilesFlying()
        {
            CombatContext contextCombat = Contexts.sharedInstance.combat;

            if (groupProjectilesFlying == null)
            {
                // Flying means it has position, flight info and an asset link, with no destruction
                // progress or destruction position yet.
                groupProjectilesFlying = contextCombat.GetGroup(CombatMatcher
                    .AllOf(CombatMatcher.Position, CombatMatcher.FlightInfo, CombatMatcher.AssetLink).NoneOf(
                        CombatMatcher.ProjectileDestructionProgress, CombatMatcher.ProjectileDestructionPosition));
            }

            return groupProjectilesFlying.GetEntities(bufferProjectilesFlying);
        }

        /// <summary>
        /// The window is [turn × turnLength, start + turnLength], or the shorter
        /// maxActionTimePlacement when restrictEndOfTurn is set. Example: turn 3 with length 5
        /// gives 15..20, so a time of 22 returns 20 and 12 returns 15.
        /// </summary>
        public static float ClampTimeInCurrentTurn(float time, bool restrictEndOfTurn = false)
        {
            CombatContext contextCombat = Contexts.sharedInstance.combat;
            float turnPrevious = contextCombat.currentTurn.i;
            float timePerTurn = contextCombat.turnLength.i;
            float timeTurnStart = timePerTurn * turnPrevious;
            float timeTurnEnd = restrictEndOfTurn ? 
                timeTurnStart + DataShortcuts.sim.maxActionTimePlacement :
                timeTurnStart + timePerTurn;
            time = Mathf.Clamp(time, timeTurnStart, timeTurnEnd);
            return time;
        }

        /// <summary>
        /// A null unit counts as immobilized, and mechs never are. Any other class is immobilized
        /// once any wrecked part sits in a socket its blueprint marks as stabilizing. Sockets
        /// missing from the blueprint are ignored.
        /// </summary>
        public static bool IsUnitImmobilized(PersistentEntity unit)
        {
            if (unit == null)
            {
                return true;
            }
            
            if (string.Equals(UnitClassKeys.mech, unit.dataKeyUnitClass.s))
            {
                return false;
            }
            
            HashSet<EquipmentEntity> parts = EquipmentUtility.GetPartsInUnit(unit);
            DataContainerUnitBlueprint blueprintCache = unit.dataLinkUnitBlueprint.data;
            bool immobilized = false;
            foreach (EquipmentEntity part in parts)
            {
                if (part.isWrecked)
                {
                    string socket = part.partParentUnit.socket;
                    DataBlockUnitBlueprintSocket socketData;
                    if (blueprintCache.sockets.TryGetValue(socket, out socketData) && socketData.stabilizing)
                    {
                        immobilized = true;
                        break;
                    }
                }
            }

            return immobilized;
        }

        /// <summary>
        /// Order matters: crashing or destroyed gives the minimum, and landing gives the maximum
        /// before any persistent lookup. Non-functional or wrecked units, missing, knocked-out or
        /// deceased pilots, and the "timed_destabilized" status all return the minimum. Only after
        /// that are modifiers added. The sum is not clamped to the min/max settings.
        /// </summary>
        public static int GetUnitStability(CombatEntity unitCombat, PersistentEntity unitPersistent = null, PersistentEntity pilot = null)
        {
            if (unitCombat.isCrashing || unitCombat.isDestroyed)
            {
                return DataShortcuts.sim.minimumStability;
            }
            
            if (unitCombat.hasLandingData)
            {
                return DataShortcuts.sim.maxStability;
            }

            if (unitPersistent == null)
            {
                unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            }
            
            int stabilityValue = 0;
            int stabilityModifier = 0;

            // The weight class supplies the base value. Without a weight class index the base
            // stays 0, and an index with no data logs an error and also keeps 0.
            if (unitCombat.hasWeightClassIndex)
            {
                int weightClassIndex = unitCombat.weightClassIndex.i;
                DataContainerUnitPerformanceClass DataContainerUnitPerformanceClass = DataHelperStats.GetWeightClassFromIndex(weightClassIndex);
                if (DataContainerUnitPerformanceClass != null && DataContainerUnitPerformanceClass.valuesWeight != null)
                {
                    stabilityValue = DataContainerUnitPerformanceClass.valuesWeight.stabilityBonus;
                }
                else
                {
                    Debug.LogError($"No weight class defined for index {weightClassIndex}");
                }
            }

            if (!unitPersistent.isFunctional || unitPersistent.isWrecked)
            {
                return DataShortcuts.sim.minimumStability;
            }

            if (pilot == null)
            {
                pilot = IDUtility.GetLinkedPilot(unitPersistent);
            }

            if (pilot == null || pilot.isKnockedOut || pilot.isDeceased)
            {
                return DataShortcuts.sim.minimumStability;
            }

            if (UnitStatusUtility.IsStatusPresent(unitCombat, "timed_destabilized"))
            {
                return DataShortcuts.sim.minimumStability;
            }
            
            // Example: bonus 5, tank penalty 1, no shield, idle penalty 2, stagger 1.7 (floored to
            // 1) gives 5 − 1 − 2 − 1 = 1.
            if (string.Equals(UnitClassKeys.tank, unitPersistent.dataKeyUnitClass.s))
            {
                stabilityModifier -= DataShortcuts.sim.minorUnitStabilityPenalty;
            }

            bool shielding = IsActivelyShielded(unitPersistent, unitCombat, "equipment_right") ||
                             IsActivelyShielded(unitPersistent, unitCombat, "equipment_left");
            bool passiveShielding = IsPassivelyShielded(unitPersistent, unitCombat, "equipment_right") ||
                                    IsPassivelyShielded(unitPersistent, unitCombat, "equipment_left");
                    
            // Active shielding takes precedence over passive. The idle penalty only applies when
            // neither shield is up and the unit has no current movement action.
            if (shielding == true)
            {
                stabilityModifier += DataShortcuts.sim.activelyShieldedStabilityBonus;
            } 
            else if (passiveShielding)
            {
                stabilityModifier += DataShortcuts.sim.passivelyShieldedStabilityBonus;
            } 
            else if(unitCombat.hasCurrentMovementAction == false)
            {
                stabilityModifier -= DataShortcuts.sim.idleUnitStabilityPenalty;
            }

            if (unitCombat.hasStaggerDebuff)
            {
                stabilityModifier -= Mathf.FloorToInt(unitCombat.staggerDebuff.amount);
            }

            int result = stabilityValue + stabilityModifier;
            return result;
        }

        /// <summary>
        /// Returns 0 when the combat context or its simulation time component is absent, so callers
        /// outside combat get a neutral time.
        /// </summary>
        public static float GetSimulationTime()
        {
            CombatContext contextCombat = Contexts.sharedInstance.combat;
            if (contextCombat == null || !contextCombat.hasSimulationTime)
            {
                return 0f;
            }
            return contextCombat.simulationTime.f;
        }

        /// <summary>
        /// Non-units return zero position and identity rotation. When timeChecked roughly matches
        /// the current simulation time (or prediction time if projected), the stored components are
        /// read directly. Any other time is sampled from the unit's path, with rotation built from
        /// the path's forward vector.
        /// </summary>
        public static void GetUnitTransformAtTime
        (
            this CombatEntity unitCombat, float timeChecked, bool projected, bool center, 
            out Vector3 pos, out Quaternion rot
        )
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            if (unitCombat == null || !unitCombat.isUnitTag)
            {
                return;
            }

            CombatContext contextCombat = Contexts.sharedInstance.combat;
            if (UtilityMath.RoughlyEqual(projected ? contextCombat.predictionTime.f : contextCombat.simulationTime.f, timeChecked))
            {
                if (projected)
                {
                    pos = unitCombat.projectedPosition.v;
                    rot = unitCombat.projectedRotation.q;
                }
                else
                {
                    pos = unitCombat.position.v;
                    rot = unitCombat.rotation.q;
                }
            }
            else
            {
                PathUtility.GetProjectedTransformAtTime(unitCombat, timeChecked, out pos, out Vector3 forward);
                rot = Quaternion.LookRotation(forward, Vector3.up);
            }

            // The local center point is rotated by the unit's orientation before it is added, so
            // "center" follows the unit's facing.
            if (center && unitCombat.hasLocalCenterPoint)
            {
                pos += rot * unitCombat.localCenterPoint.v;
            }
        }

        /// <summary>
        /// Same as the projected overload with projected = false.
        /// </summary>
        public static Vector3 GetTargetPointFinal(float timeChecked, Vector3 fromPos, ActionEntity parentAction, out Vector3 offset)
        {
            return GetTargetPointFinal(timeChecked, fromPos, parentAction, false, out offset);
        }

        /// <summary>
        /// The owner's centered transform at timeChecked becomes the reference frame. If the owner
        /// entity is missing, fromPos and identity rotation are used instead.
        /// </summary>
        public static Vector3 GetTargetPointFinal(float timeChecked, Vector3 fromPos, ActionEntity parentAction, bool projected, out Vector3 offset)
        {
            Vector3 pos = fromPos;
            Quaternion rot = Quaternion.identity;

            CombatEntity unitSelf = IDUtility.GetCombatEntity(parentAction.actionOwner.combatID);
            if (unitSelf != null)
            {
                unitSelf.GetUnitTransformAtTime(timeChecked, projected, true, out pos, out rot);
            }

            return GetTargetPointFinal(timeChecked, fromPos, parentAction, pos, rot, out offset, projected);
        }

        /// <summary>
        /// Resolves the aim point for the action at timeChecked. A targeted entity wins over a
        /// targeted point. Only the point branch sets a non-zero offset, the firing center offset.
        /// With no action, or an entity target that no longer resolves, fromPos is returned.
        /// </summary>
        public static Vector3 GetTargetPointFinal(float timeChecked, Vector3 fromPos, ActionEntity parentAction, Vector3 ownerPos, Quaternion ownerRot, out Vector3 offset, bool projected = false)
        {
            Vector3 result = fromPos;

            offset = Vector3.zero;
            if (parentAction == null)
            {
                return result;
            }

            if (parentAction.hasTargetedEntity)
            {
                CombatEntity target = IDUtility.GetCombatEntity(parentAction.targetedEntity.combatID);
                if (target != null)
                {
                    target.GetUnitTransformAtTime(timeChecked, projected, true, out Vector3 targetPos, out Quaternion targetRot);
                    offset = Vector3.zero;
                    result = targetPos;

                    if (parentAction.hasTargetedEntityLocalOffsets)
                    {
                        TargetedEntityLocalOffsets offsetData = parentAction.targetedEntityLocalOffsets;
                        
                        // Progress T skips a buffer at both ends of the action. Example: start 10,
                        // duration 3, buffer 0.5, time 11.5 gives timeActual 1, durationActual 2
                        // and T 0.5. The 0.01 floor avoids dividing by zero on very short actions.
                        float buffer = DataShortcuts.anim.targetedActionBuffer;
                        float timeActual = Mathf.Max(0f, timeChecked - parentAction.startTime.f - buffer);
                        float durationActual = Mathf.Max(0.01f, parentAction.duration.f - buffer * 2f);
                        float T = Mathf.Clamp01(timeActual / durationActual);
                        if (offsetData.interpolationEased)
                        {
                            T = UtilityMath.EaseInOutSine(T, 0f, 1f);
                        }

                        // Offsets are expressed in a frame facing from the owner to the target, so
                        // the same offsets follow the line of fire wherever the two units stand.
                        Quaternion towardsTarget = Quaternion.LookRotation((targetPos - ownerPos).normalized);
                        Vector3 local0 = offsetData.from;
                        Vector3 local1 = offsetData.to;
                        if (offsetData.interpolationLinear)
                        {
                            Vector3 local = Vector3.Lerp(local0, local1, T);
                            result = targetPos + towardsTarget * local;
                        }
                        else
                        {
                            Quaternion rot0 = Quaternion.LookRotation(local0.normalized, Vector3.up);
                            Quaternion rot1 = Quaternion.LookRotation(local1.normalized, Vector3.up);
                            float length = Mathf.Lerp(local0.magnitude, local1.magnitude, T);
                            Quaternion rot = Quaternion.Lerp(rot0, rot1, T);
                            Vector3 local = rot * new Vector3(0f, 0f, length);
                            result = targetPos + towardsTarget * local;
                        }
                    }
                }
            }
            else if (parentAction.hasTargetedPoint)
            {
                result = parentAction.targetedPoint.v;
                
                offset = DataShortcuts.anim.firingCenterOffset;

                // The secondary point uses the same buffered T, so the aim travels from the
                // primary to the secondary point across the action's duration.
                if (parentAction.hasTargetedPointSecondary)
                {
                    TargetedPointSecondary secondaryData = parentAction.targetedPointSecondary;
                    Vector3 result2 = secondaryData.v;
                    
                    float buffer = DataShortcuts.anim.targetedActionBuffer;
                    float timeActual = Mathf.Max(0f, timeChecked - parentAction.startTime.f - buffer);
                    float durationActual = Mathf.Max(0.01f, parentAction.duration.f - buffer * 2f);
                    float T = Mathf.Clamp01(timeActual / durationActual);
                    if (secondaryData.interpolationEased)
                    {
                        T = UtilityMath.EaseInOutSine(T, 0f, 1f);
                    }

                    TargetedPointInterpolationMode interpolation = secondaryData.interpolationMode;
                    if (interpolation == TargetedPointInterpolationMode.Linear)
                    {
                        result = Vector3.Lerp(result, result2, T);
                    }
                    else
                    {
                        // The pivot for the arc is fromPos by default. ArcAroundMidpoint moves it
                        // to the midpoint of the two points, shifted along the flattened direction
                        // between them (z) and its right-hand side (x). Identical points keep
                        // fromPos.
                        Vector3 fromInterpolated = fromPos;
                        if (interpolation == TargetedPointInterpolationMode.ArcAroundMidpoint && result != result2)
                        {
                            fromInterpolated = (result + result2) * 0.5f;
                            Vector3 forward = (result2 - result).FlattenAndNormalize();
                            Vector3 right = Vector3.Cross(forward, Vector3.up);
                            fromInterpolated += forward * secondaryData.midpointOffsetLocal.z;
                            fromInterpolated += right * secondaryData.midpointOffsetLocal.x;
                        }
                        
                        // Local points are still relative to the owner, so the arc is taken around
                        // the owner origin; they are converted to world space afterwards.
                        if (parentAction.hasTargetedPointLocal)
                        {
                            Quaternion directionOld = Quaternion.LookRotation(result.normalized, Vector3.up);
                            Quaternion directionNew = Quaternion.LookRotation(result2.normalized, Vector3.up);
                            float lengthInterpolated = Mathf.Lerp(result.magnitude, result2.magnitude, T);
                            Quaternion rot = Quaternion.Lerp(directionOld, directionNew, T);
                            Vector3 pointInterpolated = rot * (Vector3.forward * lengthInterpolated);
                            result = pointInterpolated;
                        }
                        else
                        {
                            // World points arc in the ground plane around the pivot, with yaw and
                            // radius interpolated while height is lerped separately between the
                            // two points' y values.
                            Vector3 interpolationFrom0 = UtilityVector3.Flatten(result - fromInterpolated);
                            Vector3 interpolationFrom1 = UtilityVector3.Flatten(result2 - fromInterpolated);

                            Quaternion directionOld = Quaternion.LookRotation(interpolationFrom0.normalized, Vector3.up);
                            Quaternion directionNew = Quaternion.LookRotation(interpolationFrom1.normalized, Vector3.up);
                            float lengthInterpolated = Mathf.Lerp(interpolationFrom0.magnitude, interpolationFrom1.magnitude, T);
                            float heightInterpolated = Mathf.Lerp(result.y, result2.y, T);
                            Quaternion rot = Quaternion.Lerp(directionOld, directionNew, T);
                            Vector3 pointInterpolated = rot * (Vector3.forward * lengthInterpolated);
                            pointInterpolated += fromInterpolated;
                            pointInterpolated = new Vector3(pointInterpolated.x, heightInterpolated, pointInterpolated.z);
                            result = pointInterpolated;

                            DataBlockDebugDrawing debug = DataShortcuts.uiDebug;
                            if (debug.showTargetingInterpolation)
                            {
                                ShapesDrawer.DrawLine(result, result2, debug.colorDefaultBackground);
                                ShapesDrawer.DrawLine(result, result + Vector3.up * 10f, debug.colorDefaultBackground);
                                ShapesDrawer.DrawLine(result2, result2 + Vector3.up * 10f, debug.colorDefaultBackground);
                                ShapesDrawer.DrawLine(fromInterpolated, fromInterpolated + interpolationFrom0, debug.colorDefaultRed);
                                ShapesDrawer.DrawLine(fromInterpolated, fromInterpolated + interpolationFrom1, debug.colorDefaultGreen);
                                Color colorInterpolated = UnityEngine.Color.Lerp(debug.colorDefaultRed, debug.colorDefaultGreen, T);
                                ShapesDrawer.DrawLine(fromInterpolated, fromInterpolated + UnityEngine.Vector3.up * lengthInterpolated, colorInterpolated);
                                ShapesDrawer.DrawLineHighlighted(fromInterpolated, fromInterpolated + rot * (Vector3.forward * lengthInterpolated), colorInterpolated);
                            }
                        }
                        
                    }
                }

                // Local targets are converted to world space with the owner's transform here,
                // after any interpolation.
                if (parentAction.hasTargetedPointLocal)
                {
                    result = ownerPos + ownerRot * result;

                    TargetedPointLocal dataTargetedPointLocal = parentAction.targetedPointLocal;
                    if (dataTargetedPointLocal.grounded)
                    {
                        // Casts from one unit above the point, straight down up to 200 units
                        // against environment geometry. On a miss the point keeps its unsnapped
                        // height.
                        Vector3 originCast = result + Vector3.up;
                        if (Physics.Raycast(new Ray(originCast, Vector3.down), out RaycastHit hit, 200f, LayerMasks.environmentMask))
                        {
                            result = hit.point + Vector3.up * dataTargetedPointLocal.groundOffset;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only when there is no action. Otherwise it always writes
        /// TargetedPointFinal, limiting how fast the aim can swing when the active part has a
        /// positive "wpn_turnrate_limit" stat and a previous attack point exists.
        /// </summary>
        public static bool UpdateTargetPointFinal(float curTime, Vector3 fromPos, ActionEntity parentAction)
        {
            if (parentAction == null)
            {
                return false;
            }

            Vector3 result = GetTargetPointFinal(curTime, fromPos, parentAction, out Vector3 offset);
            
            if (parentAction.hasPreviousAttackPoint)
            {
                EquipmentEntity part = IDUtility.GetEquipmentEntity(parentAction.activeEquipmentPart.equipmentID);
                if (part != null)
                {
                    float stat = DataHelperStats.GetCachedStatForPart("wpn_turnrate_limit", part);
                    if (stat > 0f)
                    {
                        PreviousAttackPoint dataPrevious = parentAction.previousAttackPoint;
                        Vector3 dirPrevious = (dataPrevious.to - dataPrevious.from);
                        Vector3 dirNow = (result - fromPos);
                        // The allowed swing is stat × elapsed time, in degrees because
                        // Vector3.Angle measures degrees. Example: stat 90 and 0.5 s give 45°, so
                        // a 60° change is cut to 45°.
                        float timeElapsed = (curTime - dataPrevious.time);

                        float angle = Vector3.Angle(dirPrevious, dirNow);
                        float angleLimited = stat * timeElapsed;

                        float lengthPrevious = dirPrevious.magnitude;
                        float lengthNow = dirNow.magnitude;
                        
                        // The length may move from the previous length toward the new one by at
                        // most lengthPrevious × (K^elapsed − 1). This length is only used when the
                        // angle is limited.
                        float lengthOffset = Mathf.MoveTowards(lengthPrevious, lengthNow, lengthPrevious * (Mathf.Pow(DataShortcuts.sim.turningLimitLengthAdjustmentK, timeElapsed) - 1));

                        if (angle > angleLimited)
                        {
                            // Rotates the previous direction toward the new one around their
                            // common normal by the allowed angle, then scales it to the adjusted
                            // length.
                            Vector3 normal = Vector3.Cross(dirPrevious, dirNow).normalized;
                            result = fromPos + Quaternion.AngleAxis(angleLimited, normal) * dirPrevious.normalized * lengthOffset;
                        }
                    }
                }
            }

            parentAction.ReplaceTargetedPointFinal(result, offset);

            return true;
        }

        /// <summary>
        /// This only makes sense along ground plane - I don't have a 3D equivalent quite yet
        /// - In particular, it doesn't account for vertical position - and is "cylindrical" in nature
        /// </summary>
        public static string GetHitDirection(Quaternion objectRotation, Vector3 incomingDirection)
        {
            // Both axes and the incoming direction are flattened before the dot products, so pitch
            // is ignored. With unit-length flat vectors, 0.5 and −0.5 mark 60° and 120° from
            // forward. Example: a direction equal to forward gives dot 1 and "front"; one equal to
            // right gives forward dot 0 and right dot 1, which is "right".
            Vector3 incomingFlat = incomingDirection.Flatten();

            Vector3 forwardDirection = objectRotation * Vector3.forward;
            forwardDirection = forwardDirection.Flatten();
        
            Vector3 rightDirection = (objectRotation * Vector3.right).Flatten();

            float dotToFowardBackAxis = Vector3.Dot(forwardDirection, incomingFlat); 
            float dotToRightLeftAxis = Vector3.Dot(rightDirection, incomingFlat); 

            string dir = "";
            if (dotToFowardBackAxis >= 0 && dotToRightLeftAxis >= 0) // we are to the right of the forward-back axis
            {
                dir = dotToFowardBackAxis >= 0.5 ? "front" : "right";
            }
            else if (dotToFowardBackAxis >= 0 && dotToRightLeftAxis < 0) // we are to the left of the forward-back axis
            {
                dir = dotToFowardBackAxis >= 0.5 ? "front" : "left";
            }
            else if (dotToFowardBackAxis < 0 && dotToRightLeftAxis >= 0)
            {
                dir = dotToFowardBackAxis >= -0.5 ? "right" : "back";
            }
            else
            {
                dir = dotToFowardBackAxis >= -0.5 ? "left" : "back";
            }

            return dir;
        }

        /// <summary>
        /// A continuously interpreted multiplier, used to add heat dissipation effects like rain
        /// - A return value of 1, means, there should be no change from dissipation
        /// - A return value of 2, means, things are dissipating "twice as fast"
        /// </summary>
        public static float GetHeatDissipationMultiplier()
        {
            if (WeatherManager.instance == null) { return 1.0f;} // if there is no weather manager this code will crash from a null ref

            // Below the minimum intensity the multiplier stays 1. Above it, the multiplier scales
            // toward the maximum. Example: thresholds 0.2 and 0.8, max 2, intensity 0.5 gives
            // scalar 0.5 and 1.5. InverseLerp clamps, so intensities past the upper threshold give
            // exactly the maximum.
            float minPotencyThreshold = DataShortcuts.sim.rainMinIntensityThreshold;
            float maxPotencyThreshold = DataShortcuts.sim.rainMaxPotencyThreshold;
            float maxDissipationMultiplier = DataShortcuts.sim.rainMaxDissipationMultiplier;
            
            float intensity = WeatherManager.instance.GetPrecipitationIntensity();

            float dissipationMultiplier = 1.0f;
            
            if (intensity >= minPotencyThreshold)
            {
                float scalar = Mathf.InverseLerp(minPotencyThreshold, maxPotencyThreshold, intensity);
                dissipationMultiplier = Mathf.Lerp(1.0f, maxDissipationMultiplier, scalar);
            }
            
            return dissipationMultiplier;
        }

        /// <summary>
        /// Friendly units use the incoming damage multiplier, and all others use the outgoing one,
        /// both read from the difficulty settings.
        /// </summary>
        public static float GetDamageScaling(PersistentEntity unitPersistent)
        {
            string key = CombatUIUtility.IsUnitFriendly(unitPersistent) ? "combat_damage_incoming" : "combat_damage_outgoing";
            float multiplier = DifficultyUtility.GetMultiplier(key);
            return multiplier;
        }

        /// <summary>
        ///  Re-app the execution history flags and values, which will trigger the flag listeners
        /// </summary>
        public static void RefreshExecutionHistory(this CombatEntity host, bool triggerRedraw = false)
        {
            if (host == null || !host.hasExecutionHistory)
            {
                return;
            }

            ExecutionHistory history = host.executionHistory;
            // Replacing the component with its own flags and values fires change listeners without
            // altering the data.
            host.ReplaceExecutionHistory(history.flags, history.values);
            
            if (triggerRedraw)
            {
                CIHelperOverlays.OnHistoryRefresh(host);
            }
        }
        
        /// <summary>
        /// Contexts are bit flags OR-ed into any pending ones, so repeated requests accumulate and
        /// duplicates have no extra effect. Example: pending 1 plus context 4 gives 5.
        /// </summary>
        public static void AddScenarioStateRefreshContext(ScenarioStateRefreshContext context)
        {
            CombatContext contextCombat = Contexts.sharedInstance.combat;
            int contextsExisting = contextCombat.hasScenarioStateRefresh ? contextCombat.scenarioStateRefresh.contexts : 0;
            contextCombat.ReplaceScenarioStateRefresh(contextsExisting | (int) context);
        }

        /// <summary>
        /// Passive shielding needs only a defensive-tagged, unwrecked part in the socket with
        /// integrity above 0, whatever the unit is currently doing.
        /// </summary>
        public static bool IsPassivelyShielded(PersistentEntity persistentEntity, CombatEntity combatEntity, string socket)
        {
            EquipmentEntity partEquipmentEntity = EquipmentUtility.GetPartInUnit(persistentEntity, socket);

            if (partEquipmentEntity != null &&
                EquipmentUtility.IsPartTaggedAs(partEquipmentEntity, "type_defensive") &&
                !partEquipmentEntity.isWrecked &&
                partEquipmentEntity.hasIntegrityNormalized &&
                partEquipmentEntity.integrityNormalized.f > 0f)
            {
                return true;
            }

            return false;
        }
        
        public static bool IsActivelyShielded(PersistentEntity unitPersistent, CombatEntity unitCombat, string socket)
        {
            bool defenseActive = false;
            DataContainerSettingsAnimation dataAnimation = DataShortcuts.anim;
            ActionEntity actionGeneral = unitCombat.hasCurrentEquipmentActionGeneral ? IDUtility.GetActionEntity(unitCombat.currentEquipmentActionGeneral.actionID) : null;
            EquipmentEntity partActive = actionGeneral != null && actionGeneral.hasActiveEquipmentPart ? IDUtility.GetEquipmentEntity(actionGeneral.activeEquipmentPart.equipmentID) : null;
            ActionEntity actionUpcoming = unitCombat.hasUpcomingEquipmentActionGeneral ? IDUtility.GetActionEntity(unitCombat.upcomingEquipmentActionGeneral.actionID) : null;
            // An upcoming action only counts once its countdown is within the firing-prep
            // animation length. Its defensive part then replaces the current action's part for the
            // checks below.
            EquipmentEntity partUpcoming = actionUpcoming == null || unitCombat.upcomingEquipmentActionGeneral.countdown > dataAnimation.animationLengthFiringPrep ? null : IDUtility.GetEquipmentEntity(actionUpcoming.activeEquipmentPart.equipmentID);
            
            if (partUpcoming != null && EquipmentUtility.IsPartTaggedAs(partUpcoming, "type_defensive"))
            {
                defenseActive = true;
                partActive = partUpcoming;
            }
            
            if (partActive != null && EquipmentUtility.IsPartTaggedAs(partActive, "type_defensive"))
            {
                defenseActive = true;
            }

            // The && order relies on defenseActive being true only when a non-null part was
            // assigned, so partActive is never dereferenced while null. The part must also sit in
            // the requested socket.
            return defenseActive && !partActive.isWrecked && partActive.partParentUnit.socket == socket && partActive.hasIntegrityNormalized && partActive.integrityNormalized.f > 0f;
        }

        /// <summary>
        /// Scatter comes in degrees from Scatter2D. A positive angleMin clamps each axis into
        /// [angleMin, angleMax], so negative values are raised too. Example: −3 with min 1 and max
        /// 10 becomes 1. The scalars then weight pitch (x) and yaw (y).
        /// </summary>
        public static Quaternion ScatterAngleXY(float angleMax, float xScalar, float yScalar, int deviations, float angleMin = 0f)
        {
            Vector2 v = Scatter2D(angleMax, deviations);

            if (angleMin > 0)
            {
                v = new Vector2(Mathf.Clamp(v.x, angleMin, angleMax), Mathf.Clamp(v.y, angleMin, angleMax));
            }

            return Quaternion.Euler(v.x * xScalar, v.y * yScalar, 0f);
        }

        /// <summary>
        /// Each axis sums `deviations` uniform draws of ±maxDistance/2/deviations, so the total
        /// stays within ±maxDistance/2 and clusters nearer zero as deviations rise. Example: 10 and
        /// 2 give draws in ±2.5 and totals in ±5. Values below 1 are treated as 1.
        /// </summary>
        public static Vector2 Scatter2D(float maxDistance, int deviations)
        {
            deviations = Mathf.Max(1, deviations);
            float sectionSize = maxDistance / 2f / deviations;
            float valueA = 0;
            float valueB = 0;
            
            for (int i = 0; i < deviations; i++)
            {
                valueA += Random.Range(-sectionSize, sectionSize);
                valueB += Random.Range(-sectionSize, sectionSize);
            }
            
            return new Vector2(valueA, valueB);
        }

        /// <summary>
        /// Backing list reused by GetProjectilesFlying to avoid a new allocation per call.
        /// </summary>
        static List<CombatEntity> bufferProjectilesFlying = new List<CombatEntity>();
        static Dictionary<int, float> timesCheckedPerAction = new Dictionary<int, float>();
    }
}
