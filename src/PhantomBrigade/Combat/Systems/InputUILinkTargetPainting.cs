/*
 * Refreshes the combat targeting display whenever a target paint point is set, while the player
 * aims an action in the unit or location targeting mode. Execute needs a selected unit with a
 * linked persistent entity, and a selected action whose painting type is Targeting. It then works
 * out which unit is under the pointer and reports it to CombatUITargeting, and it may snap the
 * marker onto the currently targeted unit when the rules allow. If a part with a processed primary
 * activation subsystem is selected, it computes distance, scatter and effectiveness and sends
 * range and marker displays to WorldUICombat and CIViewCombatMarkerTargeting.
 */
using System.Collections.Generic;
using UnityEngine;

using Entitas;
using Entitas.VisualDebugging.Unity;

using PhantomBrigade.Input.Components;
using PhantomBrigade.Input.Systems;

using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Functions;

using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Combat.Systems
{
    public class InputUILinkTargetPainting : ReactiveSystem<InputEntity>
    {
        readonly CombatContext combat;
        readonly PersistentContext persistent;
        readonly InputContext input;
        
        public InputUILinkTargetPainting(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
        }

        protected override bool Filter(InputEntity entity) => true;

        /// <summary>
        /// The collector catches entities that gain TargetPaintPoint. Execute reads the
        /// context-level input.targetPaintPoint and ignores the collected list.
        /// </summary>
        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context) => 
            context.CreateCollector(InputMatcher.TargetPaintPoint);

        // Update sim state preview location

        protected override void Execute(List<InputEntity> entities)
        {
            var modeCurrent = input.combatUIMode.e;
            
            // Since && binds tighter than ||, this returns unless the mode is one of the two
            // targeting modes and a paint point exists.
            if (modeCurrent != CombatUIModes.Targeting_Units && modeCurrent != CombatUIModes.Targeting_Locations || !input.hasTargetPaintPoint)
                return;
            
            // Early out for state with no placement support

            CombatEntity combatEntity = IDUtility.GetSelectedCombatEntity();
            // Both entities must resolve: the combat entity supplies positions later on, and the
            // persistent one feeds the scenario rule check.
            PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
            if (combatEntity == null || persistentEntity == null)
                return;

            if (!input.hasSelectedAction)
                return;

            var actionKey = input.selectedAction.lookupKey;
            var action = DataMultiLinker<DataContainerAction>.GetEntry(actionKey);
            var paintingType = action.dataCore.paintingType;
            // Other painting types return here and leave the display untouched.
            if (paintingType != PaintingType.Targeting)
                return;

            // Update sim state marker display and snap to target distance

            var pointOriginal = input.targetPaintPoint.v;
            // pointMarker is the point used for display and distance. pointOriginal is kept for
            // the directional strike display, so the two can diverge below.
            var pointMarker = pointOriginal;
            // This becomes true only when the marker snaps to a valid, allowed target, and it is
            // passed on to the marker view.
            var collisionValid = false;

            // partSettable may be null. Everything up to the directional display works without it,
            // and range display stops at the part check further down.
            var partSettable = input.hasEquipmentSelection ? IDUtility.GetEquipmentEntity(input.equipmentSelection.id) : null;

            if (GameCursorSystem.TryGetCursorRaycastHit(out RaycastHit hit))
            {
                var normal = hit.normal;
                // A hit normal pointing straight up (dot ≈ 1) lifts only the marker by one unit,
                // so a paint point of (10,0,5) gives a marker at (10,1,5).
                var normalCantDisplayAsAim = Vector3.Dot(normal.normalized, Vector3.up).RoughlyEqual(1f);
                if (normalCantDisplayAsAim)
                    pointMarker = pointOriginal + Vector3.up;
            }

            if (modeCurrent == CombatUIModes.Targeting_Units)
            {
                var heavyRayCheck = DataShortcuts.sim.targetSelectionFromPaths;
                var collider = InputCombatTargetingUtility.GetCombatEntityAtPointer(out var isMine, true, heavyRayCheck, true);
                // The ID falls back to invalid when no combat entity is under the pointer.
                var unitID = collider?.id.id ?? IDUtility.invalidID;

                if (collider != null)
                {
                    Vector3 pointUnit = collider.position.v;
                    Vector3 vectorUnitToPointer = collider.projectedPosition.v - pointUnit;
                    // The collider's projected position is compared with its current one. A
                    // squared offset below 32 (under about 5.66 units) drops the hovered ID, so
                    // (3,0,4) gives 25 and is cleared, while (4,0,4) gives 32 and is kept.
                    if (vectorUnitToPointer.sqrMagnitude < 32f)
                    {
                        unitID = IDUtility.invalidID;
                    }
                    else if (collider.hasUnitCompositeChild)
                    {
                        // A composite child is checked with the same threshold, and only when the
                        // primary unit was not already cleared.
                        CombatEntity combatEntityLinked = IDUtility.GetCombatEntity(collider.unitCompositeChild.combatID);
                        if (combatEntityLinked != null)
                        {
                            Vector3 pointUnitSecondary = combatEntityLinked.position.v;
                            Vector3 vectorUnitToPointerSecondary = combatEntityLinked.projectedPosition.v - pointUnitSecondary;
                            if (vectorUnitToPointerSecondary.sqrMagnitude < 32f)
                            {
                                unitID = IDUtility.invalidID;
                            }
                        }
                    }
                }
                
                // This receives either the hovered unit's ID or invalid.
                CombatUITargeting.OnWorldCollision(unitID);

                // Check current target selected by player
                
                CombatEntity unitTargeted = combat.hasUnitTargeted ? IDUtility.GetCombatEntity(combat.unitTargeted.id) : null;
                // The snap target comes from the combat context's unitTargeted, which is separate
                // from the hovered unit above.
                PersistentEntity unitTargetedLinked = IDUtility.GetLinkedPersistentEntity(unitTargeted);
                if (unitTargeted != null && unitTargetedLinked != null)
                {
                    // Snap to unit if it's a valid target and it's allowed in rules
                    if (CombatUIUtility.IsUnitValidTarget(combatEntity, unitTargeted) && 
                        ScenarioUtility.IsNewTargetEntityAllowed(actionKey, persistentEntity, combatEntity, unitTargetedLinked.nameInternal.s))
                    {
                        // Snapping requires both checks: the target must be valid for the selected
                        // unit, and the scenario must allow it for this action key and the
                        // target's internal name.
                        collisionValid = true;
                        // Both points move to the target's projected position, and the marker is
                        // raised further to the projected centre when one is defined.
                        pointOriginal = pointMarker = unitTargeted.projectedPosition.v;
                        if (unitTargeted.hasLocalCenterPoint)
                            pointMarker = unitTargeted.GetCenterPointProjected();
                    }
                }
            }
            else
            {
                // Location targeting always clears the hovered unit.
                CombatUITargeting.OnWorldCollision(IDUtility.invalidID);
            }

            if (action.dataCore.secondaryDirection)
            {
                Vector3 strikeDirection = CombatStrikeHelper.GetStrikeDirection();
                // The strike direction is drawn from pointOriginal, not from the possibly lifted
                // marker.
                WorldUICombat.OnTargetingDirectional(pointOriginal, strikeDirection);
            }

            if (partSettable == null || !partSettable.hasPrimaryActivationSubsystem)
                return;

            // The subsystem is looked up through the equipment entity that the part's primary
            // activation subsystem refers to, and it must have processed activation data.
            DataContainerSubsystem dataSubsystemProcessed = IDUtility.GetEquipmentEntity(partSettable.primaryActivationSubsystem.equipmentID)?.dataLinkSubsystem.data;
            if (dataSubsystemProcessed?.activationProcessed == null)
                return;

            Vector3 pointShooter = combatEntity.projectedPosition.v;
            Vector3 pointShooterCenter = combatEntity.GetCenterPointProjected();
            // Distance is measured from the shooter's projected ground position to the marker,
            // while ranges are drawn from the shooter's projected centre.
            float distanceToOriginal = Vector3.Distance(pointMarker, pointShooter);
            Vector3 vectorToOriginal = pointMarker - pointShooter;
            Vector3 vectorToOriginalDir = vectorToOriginal.normalized;

            var isUnitFriendly = CombatUIUtility.IsUnitFriendly(combatEntity);
            var isUnitSelected = CombatUIUtility.IsUnitSelected(combatEntity);
            bool partIsDefensive = EquipmentUtility.IsPartTaggedAs(partSettable, "type_defensive");

            // Scatter is evaluated at the combat context's current prediction time.
            float scatterAngle = ActionUtility.GetScatterAngleAtTime(combatEntity, partSettable, combat.predictionTime.f);
            float stat_wpn_range_min = DataHelperStats.GetCachedStatForPart("wpn_range_min", partSettable);
            float stat_wpn_range_max = DataHelperStats.GetCachedStatForPart("wpn_range_max", partSettable);

            // Notice: this is an aggressive temp approach to range display for defensive parts
            if (partIsDefensive)
            {
                // Defensive parts get fixed ring values and return before any effectiveness or
                // projectile data is read.
                WorldUICombat.OnRangeDisplay(-1, 0, pointShooterCenter, pointMarker, new Vector4(1f, 6f, 11f, 16f), false, true, 90f, true, 9f, false, true);
                return;
            }

            DataBlockSubsystemProjectile_V2 dataSubsystemProjectile = dataSubsystemProcessed?.projectileProcessed;

            var effectivenessData = partSettable.effectivenessData;
            // This flag chooses between the full marker view and the compact one further down.
            var hasEffectivenessRanges = dataSubsystemProjectile?.falloff?.curve != null || dataSubsystemProjectile?.falloffGlobal != null;
            var hasGuidance = dataSubsystemProjectile?.guidanceData != null;
                
            float effectiveness = DataHelperStats.GetEffectivenessAtDistance(dataSubsystemProjectile, distanceToOriginal, 
                scatterAngle, stat_wpn_range_min, stat_wpn_range_max, false, 
                out float rangeWorst, out float rangeLike);

            // The penetration flag is set when the cached charge stat is zero or negative.
            var penetrationMissing = DataHelperStats.GetCachedStatForPart("wpn_penetration_charges", partSettable) <= 0f;

            // Aim display is turned off for projectiles that have guidance data.
            var rangeEnableAim = !hasGuidance;
            
            DataBlockUITrajectory uiTrajectory = dataSubsystemProjectile?.uiTrajectory;

            var predictionTimePerceived = combat.predictionTime.f;
            if (dataSubsystemProjectile?.uiSpeedAverage != null && dataSubsystemProjectile.uiSpeedAverage.f > 0)
                predictionTimePerceived += dataSubsystemProjectile.uiSpeedAverage.f;

            // The out flag isCursorPointInRange is passed only to the full marker view.
            WorldUICombat.OnRangeDisplay(out bool isCursorPointInRange, -1, 0, pointShooterCenter, pointMarker, effectivenessData.ranges, true, 
                rangeEnableAim, scatterAngle, true, distanceToOriginal, penetrationMissing, false, true, uiTrajectory);
            
            if (hasEffectivenessRanges)
            {
                CIViewCombatMarkerTargeting.ins.OnRangeChange(effectiveness, rangeWorst, rangeLike, scatterAngle,
                    distanceToOriginal, isCursorPointInRange, collisionValid, pointMarker, partSettable, dataSubsystemProjectile);
            }
            else
            {
                // Shot time prefers the trajectory's arrival time, then distance over average
                // speed (120 over 60 gives 2), then, for non-beam parts, the wpn_speed stat
                // clamped to at least 1. Beams keep 0.
                float shotTime = 0f;

                if (dataSubsystemProjectile?.uiTrajectory != null)
                    shotTime = dataSubsystemProjectile.uiTrajectory.GetArrivalTime(distanceToOriginal);
                else if (dataSubsystemProjectile?.uiSpeedAverage != null && dataSubsystemProjectile.uiSpeedAverage.f > 0)
                {
                    var shotSpeed = dataSubsystemProjectile.uiSpeedAverage.f;
                    shotTime = distanceToOriginal / shotSpeed;
                }
                else if (dataSubsystemProcessed?.beamProcessed == null)
                {
                    var shotSpeed = Mathf.Max(1f, DataHelperStats.GetCachedStatForPart("wpn_speed", partSettable));
                    if (shotSpeed > 0f)
                        shotTime = distanceToOriginal / shotSpeed;
                }

                // The compact view receives the y and z components of the part's effectiveness
                // ranges.
                CIViewCombatMarkerTargeting.ins.OnRangeChangeCompact(distanceToOriginal, effectivenessData.ranges.y, effectivenessData.ranges.z, shotTime,
                    collisionValid, pointMarker);
            }
        }
    }
}
