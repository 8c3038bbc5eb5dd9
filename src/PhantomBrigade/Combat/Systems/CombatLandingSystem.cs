/*
 * Drives units through their drop-in landing each time simulation time changes. The system works
 * on every unit that has landing data and an arrival time and is neither destroyed nor hidden. For
 * each one it measures the time since arrival and either interpolates from a custom start pose or
 * samples the visual's landing animation clip, moving the unit with ForceUnitTransform. A unit
 * that finishes, or lacks a linked persistent entity, visual manager or VFX manager, is snapped to
 * its final pose and queued. A second pass then strips the landing components, marks the
 * persistent entity functional, ends the landing VFX, shows world markers again and redraws the
 * unit tabs once.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.View;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatLandingSystem : ReactiveSystem<CombatEntity>
    {
        private static bool enableSmoothDamping = false;

        private CombatContext combat;
        /// <summary>
        /// Units still landing; removing LandingData in the second pass drops a unit from this
        /// group, so it is not processed again.
        /// </summary>
        private IGroup<CombatEntity> unitGroup;
        
        /// <summary>
        /// Reused list that the group fills on each Execute, so the per-tick snapshot does not
        /// allocate a new list.
        /// </summary>
        private List<CombatEntity> entityBuffer = new List<CombatEntity>();
        /// <summary>
        /// Ids of units whose landing ended this pass; it is static, cleared at the start of each
        /// Execute, and only acted on after the main loop has finished.
        /// </summary>
        private static List<int> unitsToRemove = new List<int>();

        public CombatLandingSystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;
            this.unitGroup = combat.GetGroup(CombatMatcher.AllOf
            (
                CombatMatcher.UnitTag,
                CombatMatcher.LandingData,
                CombatMatcher.ArrivalTime)
                .NoneOf(CombatMatcher.Destroyed, CombatMatcher.Hidden));
        }

        /// <summary>
        /// Only entities that still carry SimulationTime when the collector is drained get through.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        /// <summary>
        /// Fires whenever SimulationTime is added or replaced, so landing advances once per
        /// simulation time change, not per frame.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Snapshot of the group; the loop reads from this list, not from the live group.
            List<CombatEntity> units = unitGroup.GetEntities(entityBuffer);

            float time = combat.simulationTime.f;
            float timeDelta = combat.simulationDeltaTime.f;

            unitsToRemove.Clear();

            // Deduplicates ids so a unit is finalized at most once per pass even if it is queued
            // twice.
            void endEntityLanding(int id)
            {
                if (!unitsToRemove.Contains(id))
                {
                    unitsToRemove.Add(id);
                }
            }

            foreach (var unit in units)
            {
                var connector = IDUtility.GetLinkedPersistentEntity(unit);
                LandingData landingData = unit.landingData;

                CombatView view = unit.hasCombatView ? unit.combatView.view : null;
                IUnitVisualManager visualManager = view != null ? view.visualManager : null;
                UnitVFXManagerBase vfxManager = visualManager != null ? visualManager.GetVFXManager() : null;

                // Finalize if the linked persistent entity, visual manager or VFX manager is missing
                if (connector == null || visualManager == null || vfxManager == null)
                {
                    // Without these dependencies nothing can be animated, so the unit goes
                    // straight to its final pose and finishes.
                    TriggerEventDelegates.ForceUnitTransform(unit, landingData.positionFinal, landingData.directionFinal, false);
                    endEntityLanding(unit.id.id);
                    continue;
                }

                float arrivalTime = unit.arrivalTime.f;
                // Negative before arrival: with arrival 3 and time 2.5 the value is -0.5, so
                // neither path moves the unit and it stays pending.
                float landingDuration = time - arrivalTime;

                if (unit.hasLandingDataCustom)
                {
                    LandingDataCustom landingCustom = unit.landingDataCustom;
                    float duration = landingCustom.duration;

                    // A duration of zero or less, or elapsed time that has reached the duration,
                    // falls to the else branch and snaps to the final pose.
                    if (duration > 0f && landingDuration < duration)
                    {
                        if (landingDuration > 0f)
                        {
                            // Example: duration 2 and elapsed 0.5 give t = 0.25; with easing,
                            // sin(0.25·π/2) ≈ 0.38, so the motion starts fast and settles.
                            float t = Mathf.Clamp01(landingDuration / duration);

                            if (landingCustom.easing)
                            {
                                t = EaseOutSine(0f, 1f, t);
                            }

                            var rotationBase = Quaternion.LookRotation(landingData.directionFinal);
                            // directionStart is taken relative to the final facing, so the start
                            // rotation is rotationBase composed with it and blends to rotationBase
                            // as t reaches 1.
                            var rotationInterpolated = Quaternion.Lerp(rotationBase * Quaternion.LookRotation(landingCustom.directionStart), rotationBase, t);

                            // positionStart is an offset in the final-facing local space; with
                            // identity facing, (0,10,0) starts the unit 10 units above
                            // positionFinal.
                            var landingPositionBase = landingData.positionFinal + rotationBase * landingCustom.positionStart;
                            var landingPosition = landingData.positionFinal;
                            var positionInterpolated = Vector3.Lerp(landingPositionBase, landingPosition, t);

                            TriggerEventDelegates.ForceUnitTransform(unit, positionInterpolated, rotationInterpolated * Vector3.forward, false);
                        }
                    }
                    else
                    {
                        TriggerEventDelegates.ForceUnitTransform(unit, landingData.positionFinal, landingData.directionFinal, false);
                        endEntityLanding(unit.id.id);
                    }
                }
                else
                {
                    // The default path needs a clip with positive length plus a root and a pivot;
                    // if any is missing, the else below snaps and finishes.
                    visualManager.GetLandingDependencies(out AnimationClip clip, out GameObject root, out Transform landingPivot);

                    if (clip != null && clip.length > 0f && root != null && landingPivot != null)
                    {
                        float clipLength = clip.length;

                        // Landing animation still in progress
                        if (landingDuration < clipLength)
                        {
                            if (landingDuration > 0f)
                            {
                                // First active frame of landing animation: 
                                // Create a landing VFX event
                                // Hide and suspend all other visual spawn things - hardpoints, tabs, whatever
                                if (!landingData.started)
                                {
                                    landingData.started = true;

                                    vfxManager.OnLandingStart();

                                    // Markers are hidden here and shown again in the removal pass
                                    // with true.
                                    CIHelperWorldMarkers.OnUnitVisibilityChanged(unit.id.id, false);

                                    // Start mech airdrop animation on the MechAnimationView
                                    if (unit.hasMechAnimationView && unit.mechAnimationView.view.gameObject != null)
                                        {
                                        var mechAnimationView = unit.mechAnimationView.view;
                                        if (mechAnimationView != null && mechAnimationView.animator != null)
                                        {
                                            mechAnimationView.animator.SetBool (AnimParamsHashed.isSpawnAirDrop, true);
                                        }
                                    }
                                    
                                    // audio
                                    if (connector.hasDataKeyUnitClass)
                                    {
                                        // Sound is attached to the view transform so it follows
                                        // the unit; only the mech and tank class keys get a sound.
                                        var linkedTransform = view.transform;
                                        
                                        if (connector.dataKeyUnitClass.s == UnitClassKeys.mech)
                                        {
                                            AudioUtility.CreateLinkedAudioEvent("mech_spawn_airdrop", linkedTransform);
                                        }
                                        else if (connector.dataKeyUnitClass.s == UnitClassKeys.tank)
                                        {
                                            AudioUtility.CreateLinkedAudioEvent("tank_spawn_airdrop", linkedTransform);
                                        }
                                    }
                                }

                                // If animation is stuttering due to irregular DT measurement, this can be fixed easily by resampling at 120 fps instead of current dt measurement
                                float animationTimeActual = Mathf.Clamp(landingDuration, 0f, clipLength);
                                
                                // Posing the root at the elapsed time moves landingPivot, and its
                                // local transform is read right after as the landing offset.
                                clip.SampleAnimation(root, animationTimeActual);
                                
                                var unitRotation = Quaternion.LookRotation(landingData.directionFinal);
                                // The pivot's local offset is turned into the final facing and
                                // added to the final position; a pivot at (0,20,0) with identity
                                // facing puts the unit 20 units above positionFinal.
                                var positionLanding = landingData.positionFinal + unitRotation * landingPivot.localPosition;
                                var rotationLanding = unitRotation * landingPivot.localRotation;
                                var scaleLanding = landingPivot.localScale;

                                // The VFX gets position, rotation and scale; the unit itself only
                                // gets position and a forward direction.
                                vfxManager.OnLandingUpdate(positionLanding, rotationLanding, scaleLanding);
                                                               
                                TriggerEventDelegates.ForceUnitTransform(unit, positionLanding, rotationLanding * Vector3.forward, false);
                                Debug.DrawLine(positionLanding, positionLanding + landingData.directionFinal * 10f, UnityEngine.Color.magenta);
                            }
                        }
                        // End landing animation
                        else
                        {
                            // Elapsed time has reached the clip length, so the pose is snapped to
                            // the final values and the unit is queued to finish.
                            TriggerEventDelegates.ForceUnitTransform(unit, landingData.positionFinal, landingData.directionFinal, false);
                            endEntityLanding(unit.id.id);
                        }
                    }
                    else
                    {
                        TriggerEventDelegates.ForceUnitTransform(unit, landingData.positionFinal, landingData.directionFinal, false);
                        endEntityLanding(unit.id.id);
                    }
                }                
            }

            if (unitsToRemove.Count > 0)
            {
                foreach (int id in unitsToRemove)
                {
                    // Units are looked up by id again because only ids were queued.
                    var unit = IDUtility.GetCombatEntity(id);

                    unit.RemoveLandingData();

                    if (unit.hasLandingDataCustom)
                    {
                        unit.RemoveLandingDataCustom();
                    }

                    var connector = IDUtility.GetLinkedPersistentEntity(unit);
                    // The persistent entity is marked functional only after landing ends, and only
                    // when one is linked.
                    if (connector != null)
                        connector.isFunctional = true;
                        
                    CombatView view = unit.hasCombatView ? unit.combatView.view : null;
                    IUnitVisualManager visualManager = view != null ? view.visualManager : null;
                    UnitVFXManagerBase vfxManager = visualManager != null ? visualManager.GetVFXManager() : null;

                    // Units without these managers still lose their landing components, but they
                    // skip the VFX end call and the marker restore.
                    if (visualManager == null || vfxManager == null)
                        continue;
                        
                    vfxManager.OnLandingEnd();
                    CIHelperWorldMarkers.OnUnitVisibilityChanged(unit.id.id, true);
                }

                // Make sure the displayed parts have passives applied, example scenario requires this
                CIViewCombatMode.ins.RedrawUnitTabs();
            }
        }

        /// <summary>
        /// Returns start + (end − start)·sin(val·π/2): val 0 gives start, val 1 gives end, and val
        /// 0.5 gives about 70.7% of the way.
        /// </summary>
        private static float EaseOutSine(float start, float end, float val)
        {
            end -= start;
            return end * Mathf.Sin(val / 1 * (Mathf.PI * 0.5f)) + start;
        }
    }
}
