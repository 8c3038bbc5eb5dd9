/*
 * Runs once per simulation time update and traces every energy beam entity through the scene.
 * Beams are handled in ascending generation order. For each one, ProcessEmission casts a ray
 * against the environment to set the projected segment. ProcessProjection then sphere-casts along
 * that segment against units, accumulates damage ticks and builds up target vulnerability. It
 * emits contact-beam damage events and stops at the first damageable unit. An aligned reflector
 * truncates the beam there and creates or updates a child beam of the next generation, which is
 * appended to the buffer and processed later in the same Execute. The per-call buffers are cleared
 * at both ends of Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    using Components;
    using Data;
    using Data.UI;
    using Linking;

    public class BeamProjectionSystem : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// Combat context, used for simulation time and delta, for creating child beam entities,
        /// and for the achievement unlock.
        /// </summary>
        CombatContext combat;
        /// <summary>
        /// Live group of every entity with an energy beam emission; it is copied into
        /// beamGroupBuffer before processing so that the list can grow while the loop runs.
        /// </summary>
        IGroup<CombatEntity> beamGroup;

        /// <summary>
        /// Beams paired with their generation for the current Execute; children created during the
        /// loop are appended here, so the buffer can grow while it is iterated.
        /// </summary>
        private readonly List<BeamGenInfo> beamGroupBuffer = new List<BeamGenInfo>();
        /// <summary>
        /// Shared hit buffer for the sphere cast; SphereCastNonAlloc fills at most its 1000 slots
        /// and ignores any hits beyond that.
        /// </summary>
        private readonly RaycastHit[] castHits = new RaycastHit[1000];
        /// <summary>
        /// Unit IDs already damaged by the beam currently being projected, so a unit with several
        /// colliders takes damage once per projection; cleared at the start of each
        /// ProcessProjection.
        /// </summary>
        private readonly HashSet<int> damagedEntIds = new HashSet<int>();

        /// <summary>
        /// Per-Execute record of which child beam IDs each emitter produced through reflection; it
        /// feeds the achievement check and is cleared before and after each Execute.
        /// </summary>
        private readonly List<BeamReflectInfo> beamReflectInfo = new List<BeamReflectInfo>();

        private RaycastComparer raycastComparer = new RaycastComparer();
        private BeamGenComparer beamComparer = new BeamGenComparer();

        /// <summary>
        /// Pairs a beam entity with its generation: 0 for a directly emitted beam, parent
        /// generation + 1 for each reflected segment.
        /// </summary>
        public struct BeamGenInfo
        {
            public CombatEntity ent;
            public int gen;

            public BeamGenInfo(CombatEntity p_ent, int p_gen)
            {
                ent = p_ent;
                gen = p_gen;
            }
        }

        /// <summary>
        /// One entry per emitter combat ID, listing child beam entity IDs created through
        /// reflection in the current Execute, in the order they were recorded.
        /// </summary>
        public struct BeamReflectInfo
        {
            public int id;
            public List<int> reflectEntIds;

            public BeamReflectInfo(int ip_d, List<int> p_reflectEntIds)
            {
                id = ip_d;
                reflectEntIds = p_reflectEntIds;
            }
        }

        /// <summary>
        /// Fallback stats for beams without a BeamStats component: range 60, damage radius 1,
        /// buildup 0.5 s and speed 500.
        /// </summary>
        BeamStats beamStatsDefault;

        /// <summary>
        /// Orders cast hits by distance from the cast origin so that units are visited front to
        /// back.
        /// </summary>
        public class RaycastComparer : IComparer<RaycastHit>
        {
            public int Compare(RaycastHit x, RaycastHit y)
            {
                return x.distance.CompareTo(y.distance);
            }
        }

        /// <summary>
        /// Orders beams by generation so that parents are handled before their children; List.Sort
        /// is not stable, so beams of equal generation have no guaranteed order.
        /// </summary>
        public class BeamGenComparer : IComparer<BeamGenInfo>
        {
            public int Compare(BeamGenInfo x, BeamGenInfo y)
            {
                return x.gen.CompareTo(y.gen);
            }
        }

        public BeamProjectionSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            // Any entity with an EnergyBeamEmission counts as a beam to project, whether it was
            // fired directly or created as a reflected child.
            beamGroup = contexts.combat.GetGroup
            (
                CombatMatcher.AllOf
                (
                    CombatMatcher.EnergyBeamEmission
                )
            );

            beamStatsDefault = new BeamStats
            {
                weaponRangeMax = 60f,
                weaponDamageRadius = 1f,
                weaponDamageBuildup = 0.5f,
                weaponProjectileSpeed = 500f
            };
        }

        // Use simulation time entity for catching up with all simulation events
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Reacting to SimulationTime means the system runs each time the simulation clock is
            // replaced, including steps taken to catch up.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Rejects collected entities whose SimulationTime was removed before Execute ran.
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Time and delta are read from the context once, so every beam in this pass shares the
            // same values.
            float currentTime = combat.simulationTime.f;
            float dt = combat.simulationDeltaTime.f;
            
            // Both buffers are cleared first so that nothing left from an earlier pass affects
            // sorting or the achievement check.
            beamGroupBuffer.Clear();
            beamReflectInfo.Clear();

            foreach (CombatEntity beamEnt in beamGroup)
            {
                // A beam without a parent link is treated as generation 0.
                beamGroupBuffer.Add(new BeamGenInfo(beamEnt, beamEnt.hasBeamParent ? beamEnt.beamParent.generationId : 0));
            }

            // Sort by ascending generation index to process initial beams first and process all reflects afterwards
            beamGroupBuffer.Sort(beamComparer);

            // Count is read on each iteration, so a child appended by ProcessProjection is reached
            // later in this same loop. It has a higher generation and so is still processed after
            // its parent.
            for (int i = 0; i < beamGroupBuffer.Count; i++)
            {
                CombatEntity beamEnt = beamGroupBuffer[i].ent;

                // Ignore destroyed beams
                if (beamEnt.isDestroyed)
                    continue;

                var beamEmission = beamEnt.energyBeamEmission;
                // Owner ID can be invalidID; ProcessProjection then gets a null owner entity,
                // skips the same-composite check, and records invalidID as the unit-hit owner.
                int ownerEntId = beamEnt.hasOwnerEntity ? beamEnt.ownerEntity.ownerId : IDUtility.invalidID;

                // Beams without their own stats fall back to the shared default instance.
                var beamStats = beamEnt.hasBeamStats ? beamEnt.beamStats : beamStatsDefault;

                // Check for a potential full stop during reflection and destroy full beam segment if not even origin point is valid
                // - This might be caused by reflection and impact entities being destroyed between checks
                if (beamEnt.hasBeamParent)
                {
                    // A child whose parent entity is gone or destroyed is destroyed itself and
                    // skipped, so an orphaned reflected segment does not keep firing.
                    var beamEntParent = IDUtility.GetCombatEntity(beamEnt.beamParent.entId);
                    if (beamEntParent == null || beamEntParent.isDestroyed)
                    {
                        beamEnt.isDestroyed = true;
                        continue;
                    }
                }

                // Emit beam, store the initial projection point in entity for the next step
                
                Collider colliderHit = ProcessEmission(beamEnt, beamEmission, beamStats, currentTime, out Vector3 colliderHitPos);
                // Read after ProcessEmission, because that call replaces the projection with this
                // pass's start and end points.
                var beamProjection = beamEnt.energyBeamProjection;

                // Process
                
                int gen = beamGroupBuffer[i].gen;
                // The generation sets damage attenuation in ProcessProjection and is the base for
                // any child's generation.
                ProcessProjection(beamEnt, beamProjection, colliderHit, colliderHitPos, ownerEntId, dt, gen, currentTime);
            }
            
            beamGroupBuffer.Clear();
            beamReflectInfo.Clear();
        }

        /// <param name="hitPosition">
        /// World position of the beam emission's hit point
        /// </param>
        Collider ProcessEmission(CombatEntity beamEnt, EnergyBeamEmission beamEmission, BeamStats beamStats, float currentTime, out Vector3 hitPosition)
        {
            // Stays the zero vector whenever nothing is hit; callers use it only when the returned
            // collider is not null.
            hitPosition = new Vector3();
            
            // Only the direction of tgtPt is used, so how far the target point lies from the start
            // has no effect on the cast.
            Vector3 vector = (beamEmission.tgtPt - beamEmission.startPt).normalized;
            
            var ray = new Ray(beamEmission.startPt, vector);

            // Beams without a creation time count as infinitely old, so they reach full range at
            // once.
            float beamLifeTime = (beamEnt.hasCreationTime) ? currentTime - beamEnt.creationTime.f : float.MaxValue;
            // The beam grows at projectile speed until it hits max range. Example: speed 500 and
            // age 0.05 s give 25, so min(60, 25) = 25; from 0.12 s on, the range cap of 60
            // applies.
            float rayLength = Mathf.Min(beamStats.weaponRangeMax, beamLifeTime * beamStats.weaponProjectileSpeed);

            RaycastHit emitHit;
            // Only the environment mask is cast here; units are found later by the sphere cast
            // along the resulting segment.
            bool didEmitHit = Physics.Raycast(ray, out emitHit, rayLength, LayerMasks.environmentMask);

            float beamEmitLength = didEmitHit ? emitHit.distance : rayLength;
            // The projection is replaced every pass, so it always starts at the emission point and
            // ends at the first environment hit or at the current reach.
            beamEnt.ReplaceEnergyBeamProjection(beamEmission.startPt, beamEmission.startPt + vector * beamEmitLength);

            if (didEmitHit)
            {
                hitPosition = emitHit.point;
                return emitHit.collider;
            }

            return null;
        }

        void ProcessProjection
        (
            CombatEntity beamEnt, EnergyBeamProjection beamProjection, Collider colliderHit, Vector3 colliderHitPos, int ownerEntId, 
            float dt, int genId, float currentTime
        )
        {
            // Segment from start to end as set by ProcessEmission; its length is the sphere-cast
            // distance.
            Vector3 difference = beamProjection.endPt - beamProjection.startPt;
            float rayLength = difference.magnitude;

            // Accumulate tick amount in nonvolatile beam entity
            var damageTickAccumulator = beamEnt.beamDamageTickAccumulator;
            // The accumulator component is changed in place, so a fractional remainder carries
            // into the next pass. This requires the beam to already have a
            // BeamDamageTickAccumulator.
            damageTickAccumulator.f += DataShortcuts.sim.beamTicksPerSecond * dt;
            
            int damageTicks = 0;
            // Whole ticks are taken out and the fraction kept. Example: 0.7 carried plus 0.6 added
            // gives 1.3, which is one tick with 0.3 left over.
            while (damageTickAccumulator.f >= 1f)
            {
                damageTickAccumulator.f -= 1f;
                damageTicks += 1;
            }

            // Get all hits in order until hitting something solid
            damagedEntIds.Clear();
            
            // The sphere radius is the beam's damage radius, or 1 without stats; the direction is
            // the unit vector along the segment.
            int numHits = Physics.SphereCastNonAlloc(beamProjection.startPt, beamEnt.hasBeamStats ? beamEnt.beamStats.weaponDamageRadius : 1f, difference / rayLength, castHits, rayLength, LayerMasks.beamMask);
            // SphereCastNonAlloc does not return hits in distance order, so they are sorted to
            // make the first damageable or reflecting unit the nearest one.
            Array.Sort(castHits, 0, numHits, raycastComparer);

            bool reflect = false;
            // Defaults to pointing back toward the beam start and serves as the impact direction
            // for effects and damage events unless a reflector changes it.
            Vector3 reflectDir = -difference / rayLength;
            
            var ownerEnt = IDUtility.GetCombatEntity(ownerEntId);
            var ownerPersistentEnt = IDUtility.GetLinkedPersistentEntity(ownerEnt);

            for (int i = 0; i < numHits; i++)
            {
                RaycastHit hit = castHits[i];
                Collider hitCollider = hit.collider;

                var link = Utilities.GetComponentInChildOrParent<ICombatEntityLink>(hitCollider.transform);
                CombatEntity hitEnt = null;

                if (link != null)
                {
                    hitEnt = link.GetLinkedCombatEntity();

                    // Do not damage the same entity if it has multiple colliders; ignore self-damage
                    // - If any other entity is hit, we stop
                    if (hitEnt != null && hitEnt.isUnitTag && !damagedEntIds.Contains(hitEnt.id.id) && hitEnt.id.id != ownerEntId)
                    {
                        // Cache results
                        
                        bool eligibleForPersistentDamage = hitEnt.hasUnitCompositeLink;
                        // Units of the same composite instance as the owner are skipped without
                        // being damaged or recorded.
                        bool sameCompositeAsOwner = 
                            eligibleForPersistentDamage && ownerEnt != null && ownerEnt.hasUnitCompositeLink && 
                            ownerEnt.unitCompositeLink.compositeInstanceKey == hitEnt.unitCompositeLink.compositeInstanceKey;

                        if (sameCompositeAsOwner)
                            continue;

                        var persistentEnt = IDUtility.GetLinkedPersistentEntity(hitEnt);
                        // A hit blocks the beam and takes full damage only if its linked
                        // persistent entity exists, is functional, is not wrecked and is not
                        // tagged untargetable.
                        bool canDamage =
                            eligibleForPersistentDamage && persistentEnt != null && persistentEnt.isFunctional &&
                            !persistentEnt.isWrecked && !ScenarioUtility.IsUnitTagged(hitEnt, "flag_untargetable");

                        // Cache unit hit faction state
                        if (!beamEnt.hasUnitHit)
                        {
                            // The friendliness of the first unit hit is recorded once per beam and
                            // never updated afterwards; UnlockBeamReflectAchievement relies on
                            // this component being present.
                            bool isCollidedEntityFriendly = CombatUIUtility.IsUnitFriendly(IDUtility.GetLinkedPersistentEntity(hitEnt));
                            beamEnt.AddUnitHit(ownerPersistentEnt != null ? ownerPersistentEnt.id.id : IDUtility.invalidID, isCollidedEntityFriendly);
                        }

                        // Process deflection and reflection for this hit event
                        // - If there's no reflection component on the hit, don't add it to the list; reduce impact damage if any by a certain % to show that the beam was deflected
                        // - If there is a reflector component, consider angle and shift the projection's end point
                        // - When shifting the end point, create a new beam segment that starts from where the hit occurred
                        // - Beams keep track of generation index to avoid creating loops

                        damagedEntIds.Add(hitEnt.id.id);

                        bool reflectHit = false;
                        Vector3 beamHitPos = default;
                        Vector3 beamHitDir = Vector3.forward;
                        Vector3 hitPoint = hit.point;
                        Vector3 beamHitVector = (hitPoint - beamProjection.startPt).normalized;
                        // Damage attenuates by generation. Example: with a constant of 0.5, a
                        // second-generation beam deals 0.5² = 0.25 of its base; generation 0
                        // always gives 1.
                        float beamDamageMultiplier = Mathf.Pow(DataShortcuts.sim.beamReflectionDamageAttenuationK, genId);
                        if (hitEnt.hasBeamReflector)
                        {
                            var reflector = hitEnt.beamReflector;

                            // Check reflection angle against the focused entity's rotation; reflect always if entity is not rotated
                            // - Vector from beam start to the deflection point is used since this is the point of the entity where this event occurs at the moment
                            // - Some shots will pass in between reflection angle thresholds of adjacent components - this is INTENDED

                            // Bail out if surface is too askew from beam vector
                            bool reflectorAligned = true;
                            if (hitEnt.hasRotation)
                            {
                                // Both directions are flattened to the horizontal plane, so only
                                // yaw decides alignment.
                                Vector3 reflectorDir = UtilityVector3.FlattenAndNormalize(hitEnt.rotation.q * Vector3.forward);
                                Vector3 beamBackwardDir = UtilityVector3.FlattenAndNormalize(beamProjection.startPt - hit.point);
                                // The reflector reflects only if the beam comes within its facing
                                // cone. Example: angleDot 0.5 accepts a beam arriving within 60°
                                // of the reflector's forward.
                                if (Vector3.Dot(reflectorDir, beamBackwardDir) < reflector.angleDot)
                                    reflectorAligned = false;
                                else
                                    reflectDir = UtilityVector3.FlattenAndNormalize(hit.point - beamProjection.startPt); //beams parallel
                            }
                            
                            // Truncate beam at impact point
                            if (reflectorAligned)
                            {
                                // The projection component is changed in place, so the visual
                                // system draws the beam ending at the reflector.
                                beamProjection.endPt = hit.point;
                                float truncatedRayLength = (beamProjection.endPt - beamProjection.startPt).magnitude;
                                // An existing child is reused on later passes, so the properties
                                // set below on creation are copied only once.
                                var child = beamEnt.hasBeamChild ? IDUtility.GetCombatEntity(beamEnt.beamChild.entId) : null;
                                if (child == null)
                                {
                                    child = combat.CreateEntity();
                                    child.ReplaceOwnerEntity(hitEnt.id.id);
                                    child.ReplaceBeamEmitter(beamEnt.beamEmitter.combatID);
                                    if (beamEnt.hasParentPart)
                                    {
                                        child.ReplaceParentPart(beamEnt.parentPart.equipmentID);
                                    }
                                    if (beamEnt.hasParentSubsystem)
                                    {
                                        child.ReplaceParentSubsystem(beamEnt.parentSubsystem.equipmentID);
                                    }
                                    if (beamEnt.hasBeamStats)
                                    {
                                        var beamStatsCache = beamEnt.beamStats;
                                        // The child gets the range left after the truncated
                                        // segment. Example: range 60 and a hit at 25 leave 35,
                                        // never below 0.
                                        child.ReplaceBeamStats(Mathf.Max(0f, beamStatsCache.weaponRangeMax - truncatedRayLength), beamStatsCache.weaponDamageRadius, beamStatsCache.weaponDamageBuildup, beamStatsCache.weaponProjectileSpeed, beamStatsCache.reflectionAngleLimit);
                                    }
                                    if (beamEnt.hasInflictedDamage)
                                    {
                                        child.AddInflictedDamage(beamEnt.inflictedDamage.f);
                                    }
                                    if (beamEnt.hasInflictedConcussion)
                                    {
                                        child.AddInflictedConcussion(beamEnt.inflictedConcussion.f);
                                    }
                                    if (beamEnt.hasInflictedImpact)
                                    {
                                        child.AddInflictedImpact(beamEnt.inflictedImpact.f);
                                    }
                                    if (beamEnt.hasInflictedHeat)
                                    {
                                        child.AddInflictedHeat(beamEnt.inflictedHeat.f);
                                    }
                                    if (beamEnt.hasInflictedStagger)
                                    {
                                        child.AddInflictedStagger(beamEnt.inflictedStagger.f);
                                    }
                                    if (beamEnt.hasInflictedBuildup)
                                    {
                                        child.AddInflictedBuildup(beamEnt.inflictedBuildup.key, beamEnt.inflictedBuildup.amount);
                                    }
                                    if (beamEnt.hasLevel)
                                    {
                                        child.ReplaceLevel(beamEnt.level.i);
                                    }
                                    // The parent's tick fraction is carried over so the child does
                                    // not restart its tick count from zero.
                                    child.ReplaceBeamDamageTickAccumulator(beamEnt.hasBeamDamageTickAccumulator ? beamEnt.beamDamageTickAccumulator.f : 0f);
                                    // The child's creation time starts its own growth from the hit
                                    // point at projectile speed.
                                    child.ReplaceCreationTime(currentTime);
                                    beamEnt.AddBeamChild(child.id.id);
                                    // The reflecting unit becomes the child's owner and the parent
                                    // link records generation + 1, so the parent check in Execute
                                    // can destroy the child once this beam is gone.
                                    child.AddBeamParent(genId + 1, beamEnt.id.id);
                                    // Appending here makes Execute process the new child later in
                                    // this same pass.
                                    beamGroupBuffer.Add(new BeamGenInfo(child, genId + 1));                                    
                                }

                                //Redirect beam in response to hit, ignore beam direction, aim at the target
                                Vector3 targetPos = reflector.targetPos;
                                // A live target entity with a position overrides the stored target
                                // point and is aimed at its center.
                                CombatEntity reflectTargetEnt = IDUtility.GetCombatEntity(reflector.targetEntId);
                                if (reflectTargetEnt != null && reflectTargetEnt.hasPosition)
                                    targetPos = UnitUtilities.GetCenterPoint(reflectTargetEnt);

                                var oldQuat = Quaternion.LookRotation((targetPos - hitPoint).normalized);
                                var newQuat = Quaternion.LookRotation(beamHitVector);
                                float limitDegrees = beamEnt.hasBeamStats ? beamEnt.beamStats.reflectionAngleLimit : beamStatsDefault.reflectionAngleLimit;
                                // The incoming direction is turned toward the target by at most
                                // limitDegrees. Example: target 90° off the incoming line with a
                                // 30° limit gives a reflection 30° from straight on.
                                var resultQuat = Quaternion.RotateTowards(newQuat, oldQuat, limitDegrees);
                                reflectDir = resultQuat * Vector3.forward;
                                // A point 30 units along the reflection; since ProcessEmission
                                // uses only direction, this distance matters only to the debug
                                // drawing.
                                Vector3 PingTopPos = hitPoint + reflectDir * 30f;

                                reflectHit = true;
                                beamHitPos = hitPoint;
                                beamHitDir = reflectDir;

                                if (DataShortcuts.uiDebug.showBeamReflections)
                                {
                                    var debugColors = DataShortcuts.uiDebug;
                                    ShapesDrawer.DrawLine(hitPoint, hitPoint + Vector3.up * 10f, debugColors.colorDefaultBackground);
                                    ShapesDrawer.DrawLine(targetPos + Vector3.up, targetPos + Vector3.up * 11f, debugColors.colorInputFuseProximity);
                                    ShapesDrawer.DrawLine(PingTopPos, PingTopPos + Vector3.up * 10f, debugColors.colorProjProjectileFriendly);
                                    ShapesDrawer.DrawSphere(hitPoint, 0.5f, debugColors.colorProjFiring);
                                    ShapesDrawer.DrawLineHighlighted(beamProjection.startPt, hitPoint, debugColors.colorProjProjectileEnemy);
                                    ShapesDrawer.DrawLineHighlighted(hitPoint, hitPoint + beamHitVector * 30f, debugColors.colorInputFuseProximity);
                                    ShapesDrawer.DrawLineHighlighted(hitPoint + Vector3.up, targetPos + Vector3.up, debugColors.colorInputFuseProximity);
                                    ShapesDrawer.DrawLineHighlighted(hitPoint, PingTopPos, debugColors.colorInputYaw);
                                    ShapesDrawer.DrawLine(PingTopPos, PingTopPos + Vector3.up * 10f, debugColors.colorInputYaw);
                                    ShapesDrawer.DrawText(PingTopPos + Vector3.up * 11, $"{limitDegrees:0.##} | {newQuat.eulerAngles} > {resultQuat.eulerAngles} > {oldQuat.eulerAngles}", debugColors.colorInputYaw);
                                    if (dt > 0f) { Debug.Log($"Reflecting at {hitPoint} | Limit: {limitDegrees:0.##} | {newQuat.eulerAngles} > {resultQuat.eulerAngles} > {oldQuat.eulerAngles}"); }
                                }

                                // The child's emission is refreshed on every pass, so it follows
                                // the current hit point and aim even when the child already
                                // existed.
                                child.ReplaceEnergyBeamEmission(hit.point, PingTopPos);
                                if (beamEnt.hasBeamStats)
                                {
                                    var beamStatsCache = beamEnt.beamStats;
                                    // The remaining range is also refreshed on every pass, because
                                    // the truncation length changes as the beam or reflector
                                    // moves.
                                    child.ReplaceBeamStats(Mathf.Max(0f, beamStatsCache.weaponRangeMax - truncatedRayLength), beamStatsCache.weaponDamageRadius, beamStatsCache.weaponDamageBuildup, beamStatsCache.weaponProjectileSpeed, beamStatsCache.reflectionAngleLimit);
                                }

                                reflect = true;
                                // A reflected hit replaces the generation attenuation with a flat
                                // 1 minus the reflection damage negation.
                                beamDamageMultiplier = 1f - DataShortcuts.sim.beamReflectionDamageNegation;
                            }
                        }

                        if (beamDamageMultiplier > 0f)
                        {
                            if (!hitEnt.hasBeamDamageVulnerability)
                            {
                                // A unit with no vulnerability yet starts at multiplier 0, with no
                                // decay pause.
                                hitEnt.AddBeamDamageVulnerability(0f, 0);
                            }

                            var vulnerability = hitEnt.beamDamageVulnerability;

                            // Multiplier only comes from beam damage buildup, resetting back to 0 after the beam leaves the final hit
                            // - Each damage tick has a chance to increase multiplier, however:
                            // - Multiplier doesn"t start increasing while the decay pause is above 0

                            float buildupTime = beamEnt.hasBeamStats ? Mathf.Max(0.05f, beamEnt.beamStats.weaponDamageBuildup) : 0.05f;
                            // The multiplier ramps linearly over the buildup time. Example:
                            // buildup 0.5 and dt 0.1 add 0.2 per pass, reaching the clamp of 1
                            // after five passes; buildup is floored at 0.05 s.
                            vulnerability.multiplier = Mathf.Clamp(vulnerability.multiplier + dt / buildupTime, 0f, 1f);
                            // Every pass in contact resets the decay pause.
                            vulnerability.decayPause = DataShortcuts.sim.beamVulnerabilityDecayPauseOnDamage;

                            // Process damage events as needed - counter can be higher than 1 if there are multiple ticks per turn
                            if (damageTicks > 0)
                            {
                                // The impact point is projected onto the current segment so
                                // effects and damage sit on the beam line.
                                Vector3 point = GetClosestPointOnFiniteLine(hit.point, beamProjection.startPt, beamProjection.endPt);
                                // Damageable hits get an impact effect twice as large as other
                                // hits.
                                SpawnImpactFX(beamEnt, point, reflectDir, canDamage ? 2f : 1f);                                
                                if (reflectHit) { SpawnReflectionFX(beamEnt, beamHitPos, beamHitVector, beamHitDir); }
                                else if (canDamage) { SpawnReflectionFX(beamEnt, point, beamHitVector, Quaternion.Euler(45f, 0f, 0f) * beamHitVector); }

                                // The scale passed on is vulnerability × ticks × damage
                                // multiplier. Example: 0.4 × 2 ticks × 1 = 0.8 of the beam's base
                                // damage.
                                DamageEntity(ownerEntId, hitEnt, beamEnt, vulnerability.multiplier * damageTicks * beamDamageMultiplier, point, reflectDir, hit.collider);
                            }
                        }

                        // Stop processing more beam hits
                        if (canDamage)
                        {
                            Vector3 point = GetClosestPointOnFiniteLine(hit.point, beamProjection.startPt, beamProjection.endPt);
                            // A damageable unit blocks the beam: the end point moves to the hit
                            // and later hits are ignored.
                            beamProjection.endPt = point;
                            break;
                        }

                        //Finding the child beams for reflection info
                        if (reflect)
                        {
                            // A reflect always comes with a child, because the aligned branch
                            // creates or reuses one; the child is recorded under the emitter and
                            // the loop stops.
                            SaveBeamReflectInfo(beamEnt.beamEmitter.combatID, beamEnt.beamChild.entId);                           
                            break;
                        }
                    }
                }
            }

            // Clean up child beams if none generated
            // - Reflect targets will remove the child beam as needed during projection step
            if (!reflect && beamEnt.hasBeamChild)
            {
                // The beam is not reflecting now, so any child left from an earlier pass is
                // destroyed and unlinked.
                var child = IDUtility.GetCombatEntity(beamEnt.beamChild.entId);
                if (child != null)
                    child.isDestroyed = true;
                beamEnt.RemoveBeamChild();
            }

            // Spawn fancy visuals if the beam hit an indestructible collider but did not light anything on fire
            if (!reflect && colliderHit != null)
            {
                // Environment effects and area damage occur only on passes that produced at least
                // one tick.
                if (damageTicks > 0)
                {
                    SpawnImpactFX(beamEnt, colliderHitPos, reflectDir, 1f);

                    //Generating heat on other colliders
                    float impact = beamEnt.hasInflictedImpact ? beamEnt.inflictedImpact.f : 0f;
                    if (impact > 0f)
                    {
                        Vector3 position = colliderHit.transform.position;
                        bool playExtendedSFX = impact > 20f;
                        // Area damage equals impact × ticks, applied at the collider's transform
                        // position rather than at the hit point; impact above 20 requests the
                        // extended sound.
                        CombatSceneHelper.ins.areaManager.ApplyDamageToPosition(position, beamEnt.inflictedImpact.f * damageTicks, playExtendedSFX);
                    }
                }
            }
        }

        private static Vector3 GetClosestPointOnFiniteLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
        {
            Vector3 lineDirection = lineEnd - lineStart;
            float lineLength = lineDirection.magnitude;
            lineDirection.Normalize();
            // The projection is clamped to the segment. Example: start (0,0,0), end (10,0,0) and
            // point (12,3,0) give (10,0,0); a zero-length segment returns its start.
            float projectLength = Mathf.Clamp(Vector3.Dot(point - lineStart, lineDirection),0f, lineLength );
            return lineStart + lineDirection * projectLength;
        }

        /// <summary>
        /// Needs a parent subsystem and an owner to find the weapon's impact effect and faction.
        /// The enemy key and hue are used only when the owner is not friendly and an enemy variant
        /// exists; the size is clamped to 1–3.
        /// </summary>
        public static void SpawnImpactFX(CombatEntity beamEnt, Vector3 point, Vector3 direction, float sizeMultiplier)
        {
            if (beamEnt == null || !beamEnt.hasParentSubsystem || !beamEnt.hasOwnerEntity)
                return;

            sizeMultiplier = Mathf.Clamp(sizeMultiplier, 1f, 3f);

            var weaponData = IDUtility.GetEquipmentEntity(beamEnt.parentSubsystem.equipmentID)?.dataLinkSubsystem.data;
            DataBlockAssetFactionBased impactData = weaponData?.beamProcessed?.impact;
            if (impactData == null)
                return;

            bool isFriendly = CombatUIUtility.IsUnitFriendly(IDUtility.GetCombatEntity(beamEnt.ownerEntity.ownerId));
            string keyMain = isFriendly || string.IsNullOrEmpty(impactData.keyEnemy) ? impactData.key : impactData.keyEnemy;
            DataBlockFloat01 hueOffset = isFriendly || impactData.hueOffsetEnemy == null ? impactData.hueOffset : impactData.hueOffsetEnemy;

            if (!string.IsNullOrEmpty(keyMain))
            {
                AssetPoolUtility.ActivateInstance(keyMain, point, direction, impactData.scale * sizeMultiplier, null, true, false, false, false, hueOffset);
            }
        }

        /// <summary>
        /// Places the weapon's reflection effect facing the reflection direction. Faction choice
        /// works as in SpawnImpactFX, and nothing spawns without a parent subsystem, owner,
        /// reflection data or key.
        /// </summary>
        public static void SpawnReflectionFX(CombatEntity beamEnt, Vector3 point, Vector3 beamDir, Vector3 reflectionDir)
        {
            if (beamEnt == null || !beamEnt.hasParentSubsystem || !beamEnt.hasOwnerEntity)
                return;

            var weaponData = IDUtility.GetEquipmentEntity(beamEnt.parentSubsystem.equipmentID)?.dataLinkSubsystem.data;
            DataBlockAssetFactionBased reflectionData = weaponData?.beamProcessed?.reflection;
            if (reflectionData == null)
                return;

            bool isFriendly = CombatUIUtility.IsUnitFriendly(IDUtility.GetCombatEntity(beamEnt.ownerEntity.ownerId));
            string keyMain = isFriendly || string.IsNullOrEmpty(reflectionData.keyEnemy) ? reflectionData.key : reflectionData.keyEnemy;
            DataBlockFloat01 hueOffset = isFriendly || reflectionData.hueOffsetEnemy == null ? reflectionData.hueOffset : reflectionData.hueOffsetEnemy;
            Quaternion rotation = Quaternion.LookRotation(reflectionDir);
            // If the flattened reflection turns to the positive side of the beam about the up
            // axis, the effect is rolled 180° to mirror it.
            if (Vector3.SignedAngle(UtilityVector3.FlattenAndNormalize(beamDir), UtilityVector3.FlattenAndNormalize(reflectionDir), Vector3.up) > 0f)
            {
                rotation *= Quaternion.Euler(0f, 0f, 180f);
            }

            if (!string.IsNullOrEmpty(keyMain))
            {
                AssetPoolUtility.ActivateInstance(keyMain, point, rotation, reflectionData.scale, null, true, false, false, false, hueOffset);
            }
        }

        /// <summary>
        /// Creates one contact-beam damage event aimed at the hit unit, with the beam owner as
        /// source. Damage, heat, concussion and stagger are scaled by the multiplier; buildup is
        /// copied unscaled and impact is not included.
        /// </summary>
        private CombatEntity DamageEntity(int damageSourceId, CombatEntity damagedEntity, CombatEntity beamEnt, float multiplier, Vector3 pos, Vector3 impactVector, Collider hitCollider)
        {
            // By default, target is always a unit on the hit entity, even if the hit entity has no unit, level or other needed components.
            CombatEntity e = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactBeam, damagedEntity.id.id);
            e.AddEventSourceEntity(damageSourceId);
            if (beamEnt.hasParentPart)
            {
                e.AddParentPart(beamEnt.parentPart.equipmentID);
            }
            if (beamEnt.hasLevel)
            {
                e.AddLevel(beamEnt.level.i);
            }
            if (beamEnt.hasInflictedDamage)
            {
                e.AddInflictedDamage(beamEnt.inflictedDamage.f * multiplier);
            }
            if (beamEnt.hasInflictedHeat)
            {
                e.AddInflictedHeat(beamEnt.inflictedHeat.f * multiplier);
            }
            if (beamEnt.hasInflictedConcussion)
            {
                e.AddInflictedConcussion(beamEnt.inflictedConcussion.f * multiplier);
            }
            if (beamEnt.hasInflictedStagger)
            {
                e.AddInflictedStagger(beamEnt.inflictedStagger.f * multiplier);
            }
            if (beamEnt.hasInflictedBuildup)
            {
                e.AddInflictedBuildup(beamEnt.inflictedBuildup.key, beamEnt.inflictedBuildup.amount);
            }
            e.AddFacing(impactVector);
            e.AddPosition(pos);
            e.isDamageOptimal = true;

            if (hitCollider != null)
            {
                e.AddTriggerSource(hitCollider);
            }
            if (damagedEntity.hasBeamReflector)
            {
                //reflect entities don't have armor, so never counts as shields
                e.isDamageEventShielded = true;
            }

            if (DataShortcuts.sim.logCombatDamage)
            {
                Debug.Log($"- DE {IDUtility.ToLog(e)} created from beam {IDUtility.ToLog(beamEnt)} | Source C-ID {damageSourceId} | Shielded: {e.isDamageEventShielded}");
            }

            // Every damage event is followed by the achievement check for the beam that caused it.
            UnlockBeamReflectAchievement(beamEnt);

            return e;
        }

        /// <summary>
        /// Adds beamID under the emitter unitID, creating the entry if none exists; an ID already
        /// listed is not added again. BeamReflectInfo is a struct, so the updated value is written
        /// back into the list.
        /// </summary>
        private void SaveBeamReflectInfo(int unitID, int beamID)
        {
            if(beamReflectInfo.Count == 0 || !beamReflectInfo.Any(info => info.id.Equals(unitID)))
            {
                beamReflectInfo.Add(new BeamReflectInfo(unitID, new List<int>() { beamID }));
            }
            else
            {
                var index = beamReflectInfo.FindIndex(info => info.id.Equals(unitID));
                if (!beamReflectInfo[index].reflectEntIds.Contains(beamID))
                {
                    List<int> ints = beamReflectInfo[index].reflectEntIds;
                    ints.Add(beamID);
                    beamReflectInfo[index] = new BeamReflectInfo(unitID, ints);
                }
            }
        }

        /// <summary>
        /// Unlocks the achievement when this emitter has at least three reflected child beams
        /// recorded in the current pass, the damaging beam is the last one recorded, and its first
        /// unit hit was not friendly.
        /// </summary>
        private void UnlockBeamReflectAchievement(CombatEntity beamEntity)
        {
            for (int i = 0; i < beamReflectInfo.Count; i++)
            {
                BeamReflectInfo info = beamReflectInfo[i];
                if (info.id.Equals(beamEntity.beamEmitter.combatID))
                {
                    List<int> entIds = beamReflectInfo[i].reflectEntIds;
                    if (entIds.Count >= 3)
                    {
                        if (entIds[entIds.Count - 1].Equals(beamEntity.id.id) && !beamEntity.unitHit.isCollidedEntityFriendly)
                        {
                            AchievementHelper.UnlockAchievementEntity(combat, "beam_combo");
                        }
                    }
                }
            }
        }
    }
}
