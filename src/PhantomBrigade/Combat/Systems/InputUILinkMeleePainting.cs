/*
 * Redraws the melee dash preview while the player paints a target location for a selected melee
 * action. It first places the action after the unit's queued actions, moving it past any overlaps.
 * It then derives distance limits and preview settings from the blueprint, equipment part and
 * activation subsystem. Next it clamps the painted point by range, terrain and pitch, and builds a
 * point path along a height curve. MeleeUtility checks that dash and the result goes to the UI
 * views, but only a path that passes is stored in the PaintedPath and PaintedDataMelee components
 * and sent to the shockwave overlap check.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using UnityEngine;

using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    public class InputUILinkMeleePainting : ReactiveSystem<InputEntity>
    {
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;
        private readonly InputContext input;

        public InputUILinkMeleePainting(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
        }

        protected override bool Filter(InputEntity entity)
        {
            return true;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            return context.CreateCollector(InputMatcher.TargetPaintPoint);
        }
        
        /// <summary>
        /// Redraw runs on every call, not only when TargetPaintPoint changes, so the preview time,
        /// which ping-pongs with real time, keeps moving; when the collector holds entities,
        /// base.Execute also calls the override, so Redraw runs twice in that call.
        /// </summary>
        public void Execute()
        {
            base.Execute();
            Redraw();
        }

        protected override void Execute(List<InputEntity> entities)
        {
            Redraw();
        }

        private void Redraw()
        {
            // When any guard fails, this method returns without touching earlier preview output or
            // the validation flag.
            if (input.combatUIMode.e != CombatUIModes.Targeting_Locations)
                return;
            
            if (!input.hasTargetPaintPoint || !input.hasSelectedAction)
                return;

            var e = IDUtility.GetSelectedCombatEntity();
            var p = IDUtility.GetLinkedPersistentEntity(e);
            // The combat entity supplies action timing and pathing, and its persistent counterpart
            // supplies the blueprint, parts and stats.
            if (e == null || p == null || !input.hasSelectedAction)
                return;
            
            var data = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
            if (data.dataCore.paintingType != PaintingType.Melee)
                return;

            float d, t, w;

            d = data.dataCore.duration;
            
            // t starts from GetLastActionTime for the unit and becomes the start time of the
            // painted action, passed to the timeline and used as the base of the preview time.
            t = ActionUtility.GetLastActionTime(e);
            float ct = combat.currentTurn.i;
            float tl = combat.turnLength.i;

            // Tests an interval of length d starting just after t. Each pass moves t to the end of
            // the overlapping action: t 2, d 1.5 and an action at 2.5 lasting 1 give t 3.5, which
            // is then tested again. If the fourth pass still finds an overlap, t takes
            // GetLastActionTime with false and the loop ends.
            if (CombatUIUtility.IsIntervalOverlapped(e.id.id, data, t + 0.001f, d, out var overlappingActionTime))
            {
                for (int i = 0; i < 4; i++)
                {
                    // Chain the action until we find an opening or run out of attempts. Jump to the end of the last attempt after that if still overlapped.
                    if (!CombatUIUtility.IsIntervalOverlapped(e.id.id, data, t + 0.001f, d, out overlappingActionTime))
                        break;

                    var overlappingAction = IDUtility.GetActionEntity(overlappingActionTime);
                    if (overlappingAction != null)
                    {
                        float overlappingActionStartTime = overlappingAction.startTime.f;
                        float overlappingActionDuration = overlappingAction.duration.f;
                        t = overlappingActionStartTime + overlappingActionDuration;
                        
                        if (i == 3)
                        {
                            t = ActionUtility.GetLastActionTime(e, false); // Don't use any actions overlapping the last attempted time
                            break;
                        }
                    }
                }
            }

            // Don't select other unit/part values in preview if modifier is used
            bool selectionIsOriginal = !input.isModifierUsed;

            // Set up default paint values in case "current unit part preview" is not relevant
            DataContainerUnitBlueprint blueprint = p.dataLinkUnitBlueprint.data;
            // An action without equipment data counts as a chassis action, with no part or
            // subsystem. For equipment, the right socket marks the primary side, which picks the
            // preview key below.
            bool partIsChassis = data.dataEquipment is null;
            bool partIsPrimary = !partIsChassis && data.dataEquipment.partSocket == "equipment_right";
            EquipmentEntity part = partIsChassis ? null : EquipmentUtility.GetPartInUnit(p, data.dataEquipment.partSocket);
            EquipmentEntity subsystem = part == null || !part.hasPrimaryActivationSubsystem ? null : IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID);

            // Get hard limits
            float minDistance = 6f;
            float maxDistance = 12f;
            // There are three sources for the limits: dash stats when the sim setting ties melee
            // range to dash, the part's weapon range stats for equipment actions, or the action's
            // own melee_range values with 6 and 12 as defaults.
            if (DataShortcuts.sim.meleeRangeFromDash)
            {
                minDistance = blueprint.dashDistanceMin + DataShortcuts.sim.dashWindowMin;
                maxDistance = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", p);
            }
            else if (data.dataEquipment != null)
            {
                minDistance = DataHelperStats.GetCachedStatForPart("wpn_range_min", part);
                maxDistance = DataHelperStats.GetCachedStatForPart("wpn_range_max", part);
            }
            else
            {
                data.TryGetFloat("melee_range_min", out minDistance, 6);
                data.TryGetFloat("melee_range_max", out maxDistance, 12);
            }
            // Example: dashDistanceMin 4 and dashWindowMin 1 raise a minimum of 3 to 5. With
            // dashWindowMaxOffset 2 the maximum is at least 7, so 12 stays 12.
            minDistance = Mathf.Max(blueprint.dashDistanceMin + DataShortcuts.sim.dashWindowMin, minDistance); // Dash allows you to get really close
            maxDistance = Mathf.Max(minDistance + DataShortcuts.sim.dashWindowMaxOffset, maxDistance); // Range cannot be less than the boundary that dash can be executed

            DataContainerSettingsAnimation animData = DataShortcuts.anim;
            bool previewSettingsAvailable = part != null && subsystem != null;
            Vector2 timePreviewFactors = animData.meleePredictionRangeFallback;
            AnimationCurve timeRemap = animData.timeRemapMeleeFallback;
            string preview = "default_front";

            // Replace with overrides if possible
            if (previewSettingsAvailable)
            {
                timePreviewFactors = animData.meleePredictionRangeStandard;
                timeRemap = animData.timeRemapMeleeStandard;
                // The _inv keys are used while the modifier is held, and a melee_trajectory string
                // on the subsystem replaces the key. The same key later looks up shockwave data.
                preview = partIsPrimary ? (selectionIsOriginal ? "default_primary" : "default_primary_inv")
                                        : (selectionIsOriginal ? "default_secondary" : "default_secondary_inv");
                
                DataContainerSubsystem dataSubsystem = subsystem.dataLinkSubsystem.data;
                if (dataSubsystem.TryGetString("melee_trajectory", out string trajectoryKey))
                {
                    preview = selectionIsOriginal ? trajectoryKey : trajectoryKey + "_inv";
                }
            }

            // Use ping pong loop
            w = UtilityMath.PingPong(Time.realtimeSinceStartup * animData.timePreviewSpeed);
            // The global x factor blends the 0 to 1 sweep toward the chosen factor pair. Pair
            // (0.2, 0.8) with factor 0.5 gives x0 0.1 and x1 0.9, and w 0.5 then gives an offset
            // of 0.5.
            float x0 = Mathf.Lerp(0f, timePreviewFactors.x, animData.timePreviewFactors.x);
            float x1 = Mathf.Lerp(1f, timePreviewFactors.y, animData.timePreviewFactors.x);
            float predictionTimeOffset = Mathf.Lerp(x0, x1, w);
            
            // Interpolate towards the end
            if (animData.timePreviewFactors.y > 0)
            {
                predictionTimeOffset = Mathf.Lerp(predictionTimeOffset, timePreviewFactors.y, animData.timePreviewFactors.y);
            }

            // Lerp the time preview position
            float tp = t + predictionTimeOffset * d;
            
            // The offset is a fraction of the duration: t 3, d 2 and offset 0.5 give a prediction
            // target of 4.
            combat.ReplacePredictionTimeTarget(tp);
            ActionProjectionSystem.ForceNextUpdate();

            // dgm and dn use the full 3D offset to the floored paint point, while dnf and dm use
            // its horizontal part, so the range limits test horizontal distance only.
            Vector3 p0 = PathUtility.GetPathingOrigin(e, false);
            Vector3 p1 = Utilities.VectorFloor(input.targetPaintPoint.v);
            Vector3 dg = p1 - p0;
            float dgm = Vector3.Distance(p0, p1);
            Vector3 dn = dg.normalized;

            Vector3 dnf = UtilityVector3.FlattenAndNormalize(dn);

            Vector3 dvf = UtilityVector3.Flatten(dg);
            float dm = dvf.magnitude;

            bool providedPathLengthWasTooShort = false;
            bool providedPathLengthWasTooLong = false;
            // An out-of-range point is moved along the 3D direction dn to 0.1 inside the limit.
            // For example, p0 at origin, painted (3,0,0) and minimum 6 give p1 (6.1,0,0) with the
            // too-short flag set.
            if (dm < minDistance)
            {
                p1 = p0 + dn * (minDistance + 0.1f);
                providedPathLengthWasTooShort = true;
            }
            if (dm > maxDistance)
            {
                p1 = p0 + dn * (maxDistance - 0.1f);
                providedPathLengthWasTooLong = true;
            }

            // Clamp by terrain

            Vector3 rayCenter = p1 + Vector3.up;
            // The ray starts one unit above p1 and reaches 200 units down into the environment
            // layers. With no hit, p1 keeps its height.
            Ray ray = new Ray(rayCenter, Vector3.down);
            if (Physics.Raycast(ray, out var hit, 200f, LayerMasks.environmentMask))
            {
                p1.y = hit.point.y;
            }

            // Clamp by angle

            float angleLimit = DataShortcuts.sim.dashAngleLimit;
            // pt0 and pt1 are the flat direction pitched up and down by the dash angle limit.
            // Their heights at distance dgm, still measured to the painted point before the length
            // clamp, bound p1.y relative to p0.
            Vector3 pt0 = Quaternion.LookRotation(dnf, Vector3.up) * Quaternion.Euler(-angleLimit, 0, 0) * Vector3.forward;
            Vector3 pt1 = Quaternion.LookRotation(dnf, Vector3.up) * Quaternion.Euler(angleLimit, 0, 0) * Vector3.forward;
            float p1y0 = (p0 + pt0 * dgm).y;
            float p1y1 = (p0 + pt1 * dgm).y;
            p1.y = Mathf.Clamp(p1.y, p1y1, p1y0);
            dgm = Vector3.Distance(p0, p1);

            // Path calculation

            var pointCount = Mathf.Max(1, Mathf.RoundToInt(dgm / 3f));

            // These static working lists are cleared and refilled on every redraw, including ones
            // that fail validation.
            var points = reusedPoints;
            var directions = reusedDirections;
            var navLinks = reusedNavLinks;

            points.Clear();
            directions.Clear();
            navLinks.Clear();

            float py = Mathf.Min(p1.y, p0.y);
            float pydiff = p1.y - p0.y;
            float pydiffA = Mathf.Abs(pydiff);
            bool pydiffSmall = pydiffA < 1.5f;
            bool pyascending = pydiff > 0f;
            // A height change under 1.5 picks the flat curve, and larger changes pick ascent or
            // descent by sign.
            AnimationCurve trajectory = pydiffSmall ? animData.dashTrajectoryFlat : pyascending ? animData.dashTrajectoryAscent :  animData.dashTrajectoryDescent;

            float pathDistance = dgm;
            if (trajectory != null)
            {
                // With a curve, exactly pointCount points are made, with the ends fixed at p0 and
                // p1. When pointCount is 1, only p0 is added.
                for (int i = 0; i < pointCount; i++)
                {
                    if (i == 0)
                    {
                        points.Add(p0);
                    }
                    else if (i == pointCount - 1)
                    {
                        points.Add(p1);
                    }
                    else
                    {
                        float f = (float)i / pointCount;
                        // Middle points follow the straight line horizontally. Their height is the
                        // lower end plus the curve value times twice the height change: p0.y 0,
                        // p1.y 2, pointCount 3 and curve(1/3) 0.5 put point 1 at height 2.
                        float tv = trajectory.Evaluate(f) * pydiffA * 2f;
                        Vector3 pv = Vector3.Lerp(p0, p1, f);
                        Vector3 vm = new Vector3(pv.x, py + tv, pv.z);
                        points.Add(vm);
                    }

                    navLinks.Add(reusedNavLink);
                }

                pathDistance = 0f;
                for (int i = 1, iCount = points.Count; i < iCount; i++)
                {
                    Vector3 p0i = points[i - 1];
                    Vector3 p1i = points[i];
                    pathDistance += Vector3.Distance(p0i, p1i);
                    Vector3 pd = p1i - p0i;
                    Vector3 pdn = pd.normalized;
                    // The first segment's direction is added twice so that directions match points
                    // one-to-one.
                    if (i == 1)
                    {
                        directions.Add(pdn);
                    }
                    
                    directions.Add(pdn);
                }
            }
            else
            {
                // Without a curve, pointCount + 1 evenly spaced points include both ends, and each
                // faces the flat direction. pathDistance stays the straight distance dgm.
                for (int i = 0; i <= pointCount; i++)
                {
                    float f = (float) i / pointCount;
                    points.Add(Vector3.Lerp(p0, p1, f));
                    directions.Add(dnf);
                    navLinks.Add(reusedNavLink);
                }
            }
            
            // Diagnostic lines
            if (points.Count > 2)
            {
                for (int i = 1, iCount = points.Count - 1; i < iCount; i++)
                {
                    Debug.DrawLine(points[i], points[i-1], Color.white);
                }
            }

            // Targeting

            MeleeUtility.CheckDashData(data, p0, p1, out bool targetingInvalidPath, out float targetingInvalidPathWait, out Vector3 targetingInvalidPathDirection, out Vector3 targetingInvalidPathDetails);
            // CheckDashData judges the straight p0 to p1 dash. Its invalid flag and details go,
            // together with the range flags, to the world UI, the melee marker and the timeline.
            WorldUICombat.OnPaintedDashChange(points, providedPathLengthWasTooShort, providedPathLengthWasTooLong, targetingInvalidPath, minDistance, maxDistance, targetingInvalidPathDirection, targetingInvalidPathDetails);
            CIViewCombatMarkerMelee.ins.OnDashChange(p1, dgm, minDistance, maxDistance, providedPathLengthWasTooShort, providedPathLengthWasTooLong, targetingInvalidPath);
            CIViewCombatTimeline.ins.OnPaintedActionChange(p.id.id, t, d, data);

            // Range clamping alone does not invalidate the action; only the dash check does.
            var actionIsValidated = !targetingInvalidPath;
            input.isActionValidated = actionIsValidated;

            if (actionIsValidated)
            {
                // A valid path is copied into the static assigned lists, which change only here,
                // so the lists passed to ReplacePaintedPath are not rewritten by redraws that fail
                // validation.
                assignedPoints.Clear();
                assignedDirections.Clear();
                assignedNavLinks.Clear();

                foreach (var point in points)
                    assignedPoints.Add(point);

                foreach (var direction in directions)
                    assignedDirections.Add(direction);
                
                foreach (var navLink in navLinks)
                    assignedNavLinks.Add(navLink);
                
                // Send relevant values to the overlap logic
                DataContainerEquipmentShockwave dataShockwave = DataMultiLinker<DataContainerEquipmentShockwave>.GetEntry(preview, false);
                input.ReplacePaintedPath(assignedPoints, assignedDirections, assignedNavLinks, timeRemap, pathDistance);
                input.ReplacePaintedDataMelee(selectionIsOriginal, preview, previewSettingsAvailable);
                // The overlap check uses the straight end points, the preview time curve and the
                // same offset that set the prediction target.
                MeleeUtility.CheckOverlapsWithShockwave(e, p0, p1, dataShockwave, timeRemap, predictionTimeOffset, true, true, null);
            }
            else
            {
                // An invalid path ends the painted melee preview and, for the legacy VFX manager
                // type only, clears the melee shockwave.
                WorldUICombat.OnPaintedMeleeEnd();
                
                UnitVFXManagerBase vfxManager = e.combatView.view.visualManager.GetVFXManager();
                if (vfxManager != null)
                {
                    if (vfxManager is UnitVFXManager vfxManagerLegacy)
                    {
                        vfxManagerLegacy.OnMeleeShockwaveClear();
                    }
                }
            }
        }

        /// <summary>
        /// These buffers are shared by all instances of the system. reusedNavLink is the single
        /// horizontal link added once per point.
        /// </summary>
        private static List<Vector3> reusedPoints = new List<Vector3>(5); 
        private static List<Vector3> reusedDirections = new List<Vector3>(5); 
        private static List<Area.AreaNavLink> reusedNavLinks = new List<Area.AreaNavLink>(5); 
        private static Area.AreaNavLink reusedNavLink = new Area.AreaNavLink() { type = Area.AreaNavLinkType.Horizontal, destinationIndex = 0 }; 
        
        private static List<Vector3> assignedPoints = new List<Vector3>(5); 
        private static List<Vector3> assignedDirections = new List<Vector3>(5); 
        private static List<Area.AreaNavLink> assignedNavLinks = new List<Area.AreaNavLink>(5); 
    }
}
