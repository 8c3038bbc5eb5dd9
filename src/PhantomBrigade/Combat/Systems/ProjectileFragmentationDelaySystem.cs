/*
 * Each time the simulation time changes, the system scans live projectiles that carry a
 * fragmentation time and picks those whose time has come. For each, it removes the time, reads the
 * delayed fragmentation block from the projectile's data and passes it to Fragment. Fragment
 * builds each fragment through ScheduledAttackSystem, then gives it a share of the parent's
 * inflicted damage and a body visual. The parent is marked destroyed only when Fragment reports
 * success.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Splits projectiles whose fragmentation time has come into the fragments their delayed
    /// fragmentation block asks for. Fragments leave from the projectile's position along its
    /// flight direction, scattered by the block's angles, optionally turned toward a target
    /// picked by the block's unit filter, and may fragment again up to the generation limit.
    /// The projectile itself is removed without detonating.
    /// </summary>
    public class ProjectileFragmentationDelaySystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        /// <summary>
        /// Projectiles already marked destroyed or holding a destruction position are left out, so
        /// they are not split again.
        /// </summary>
        private readonly IGroup<CombatEntity> fragmentingGroup;
        /// <summary>
        /// GetEntities fills this reused list each run, so the loop walks a copy while it removes
        /// components and sets Destroyed.
        /// </summary>
        private readonly List<CombatEntity> fragmentingBuffer = new List<CombatEntity>();

        public ProjectileFragmentationDelaySystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            fragmentingGroup = combat.GetGroup(CombatMatcher
                .AllOf(CombatMatcher.FragmentationTime, CombatMatcher.DataLinkSubsystemProjectile, CombatMatcher.Position)
                .NoneOf(CombatMatcher.Destroyed, CombatMatcher.ProjectileDestructionPosition));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // The collector only signals that time moved; the entities it passes are not used, and
            // the work runs over the group.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float currentTime = combat.simulationTime.f;
            foreach (var projectile in fragmentingGroup.GetEntities(fragmentingBuffer))
            {
                // A projectile not yet due waits; one due at 2.5 is skipped at time 2.4 and split
                // on the first run at or after 2.5.
                if (projectile.fragmentationTime.f > currentTime)
                    continue;

                // The time is removed before the block is checked, so a projectile with no block
                // or a count below 1 is not examined again and flies on intact.
                projectile.RemoveFragmentationTime();
                var fragmentation = projectile.dataLinkSubsystemProjectile.data.fragmentationDelayed;
                if (fragmentation == null || fragmentation.count < 1)
                    continue;

                // On failure the projectile stays alive, now without a fragmentation time.
                if (Fragment(projectile, fragmentation, currentTime))
                    projectile.isDestroyed = true;
            }
        }

        /// <summary>
        /// Returns false only when no blueprint with processed projectile data is found; it still
        /// returns true if some fragments fail to be created.
        /// </summary>
        private static bool Fragment(CombatEntity projectile, DataBlockSubsystemProjectileFragmentationDelayed fragmentation, float currentTime)
        {
            var part = projectile.hasParentPart ? IDUtility.GetEquipmentEntity(projectile.parentPart.equipmentID) : null;
            var subsystem = projectile.hasParentSubsystem ? IDUtility.GetEquipmentEntity(projectile.parentSubsystem.equipmentID) : null;
            // A subsystem override key picks the blueprint from the data; otherwise the parent
            // subsystem's own data is used.
            var blueprint = !string.IsNullOrEmpty(fragmentation.subsystemOverride) ?
                DataMultiLinker<DataContainerSubsystem>.GetEntry(fragmentation.subsystemOverride, false) :
                subsystem != null && subsystem.hasDataLinkSubsystem ? subsystem.dataLinkSubsystem.data : null;
            if (blueprint == null || blueprint.projectileProcessed == null)
            {
                Debug.LogWarning($"Projectile {IDUtility.ToLog(projectile)} can't fragment: no subsystem with projectile data");
                return false;
            }

            var owner = projectile.hasSourceEntity ? IDUtility.GetCombatEntity(projectile.sourceEntity.combatID) : null;
            var parentAction = projectile.hasParentAction ? IDUtility.GetActionEntity(projectile.parentAction.actionID) : null;
            var targetEntity = projectile.hasProjectileTargetEntity ? IDUtility.GetCombatEntity(projectile.projectileTargetEntity.combatID) : null;

            Vector3 position = projectile.position.v;
            // Direction falls back from normalized velocity, to facing, to world forward.
            Vector3 direction = projectile.hasVelocity && projectile.velocity.v.sqrMagnitude > 0f ? projectile.velocity.v.normalized :
                projectile.hasFacing ? projectile.facing.v : Vector3.forward;
            // Without a target position, the target point is one unit ahead along the direction.
            Vector3 targetPoint = projectile.hasProjectileTargetPosition ? projectile.projectileTargetPosition.v : position + direction;

            // Filtered targets are gathered once per projectile and shared by all its fragments.
            var targetsFiltered = fragmentation.targetUnitFiltered != null ? fragmentation.targetUnitFiltered.GetFilteredUnitsUsingSettings(position, direction) : null;

            // With generationLimit 2, fragments of an original (generation 0) get generation 1 and
            // fragmentation.time as their delay; their own fragments get generation 2 and a delay
            // of 0.
            int generation = (projectile.hasProjectileIndex ? projectile.projectileIndex.generation : 0) + 1;
            // Fragments fragment again only while the generation limit allows it.
            float fragmentationDelay = generation < fragmentation.generationLimit ? fragmentation.time : 0f;
            float speed = (projectile.hasMovementSpeedCurrent ? projectile.movementSpeedCurrent.f : 0f) + fragmentation.addedSpeed;
            // With lifetimeReset and a part, the lifetime is read again from the part's stat;
            // otherwise fragments inherit the remaining time to live, or 0.
            float lifetime = fragmentation.lifetimeReset && part != null ? DataHelperStats.GetCachedStatForPart("wpn_proj_lifetime", part) :
                projectile.hasTimeToLive ? projectile.timeToLive.f : 0f;
            float ricochetChance = projectile.hasRicochetChance ? projectile.ricochetChance.f : 0f;
            int level = projectile.hasLevel ? projectile.level.i : 1;
            var projectileData = blueprint.projectileProcessed;
            // Scatter uses the sample count of the blueprint's distribution, or 1 without one.
            int scatterDistribution = projectileData.distribution != null ? projectileData.distribution.samples : 1;
            var scatterInputs = new Vector3(fragmentation.angle, fragmentation.angleMin, fragmentation.scatterUniformity);
            // With damage split, the fragments share the projectile's damage instead of each carrying all of it.
            float damageShare = fragmentation.damageSplit ? 1f / fragmentation.count : 1f;

            // The effect plays once per split at the projectile's position, not once per fragment.
            if (!string.IsNullOrEmpty(fragmentation.fxKey))
                AssetPoolUtility.ActivateInstance(fragmentation.fxKey, position, direction);

            for (int i = 0; i < fragmentation.count; i++)
            {
                var fragmentTarget = targetEntity;
                // With unitRepeats, fragments cycle through the targets (3 targets, 5 fragments
                // gives 0, 1, 2, 0, 1); otherwise fragments beyond the list keep the projectile's
                // own target.
                if (targetsFiltered != null && targetsFiltered.Count > 0)
                {
                    if (fragmentation.targetUnitFiltered.unitRepeats)
                        fragmentTarget = targetsFiltered[i % targetsFiltered.Count];
                    else if (i < targetsFiltered.Count)
                        fragmentTarget = targetsFiltered[i];
                }

                Vector3 fragmentDirection = direction;
                // The turn toward the target is capped at rotationLimit degrees; a target at the
                // projectile's own position leaves the direction unchanged.
                if (fragmentation.rotationToTarget != null && fragmentTarget != null && fragmentTarget.hasPosition)
                {
                    Vector3 toTarget = fragmentTarget.position.v - position;
                    if (toTarget.sqrMagnitude > 0f)
                        fragmentDirection = Quaternion.RotateTowards(Quaternion.LookRotation(direction), Quaternion.LookRotation(toTarget), fragmentation.rotationToTarget.rotationLimit) * Vector3.forward;
                }

                // The aim point lies along the fragment's direction, so the fragment leaves along it
                // before scatter is applied.
                float aimDistance = Mathf.Max(1f, Vector3.Distance(position, fragmentTarget != null && fragmentTarget.hasPosition ? fragmentTarget.position.v : targetPoint));
                Vector3 aimPoint = position + fragmentDirection * aimDistance;

                // The Vector3Int carries the fragment's index, its generation and the fragment
                // count.
                var fragment = ScheduledAttackSystem.CreateProjectile(owner, part, subsystem, blueprint, parentAction, fragmentTarget, aimPoint, position, fragmentDirection,
                    level, projectile.isOwnerAllied, new Vector3Int(i, generation, fragmentation.count), false, scatterInputs, scatterDistribution,
                    speed, currentTime, 0f, lifetime, fragmentationDelay, projectile.isDamageDispersed, ricochetChance);
                // A fragment that could not be created is skipped; the others are still made and
                // the projectile is still destroyed.
                if (fragment == null)
                    continue;

                // Each value is scaled by damageShare, so with damageSplit and count 4, 100 damage
                // becomes 25 per fragment; the buildup key is copied unchanged.
                ScheduledAttackSystem.AddInflictedDamageComponents(fragment,
                    (projectile.hasInflictedDamage ? projectile.inflictedDamage.f : 0f) * damageShare,
                    (projectile.hasInflictedImpact ? projectile.inflictedImpact.f : 0f) * damageShare,
                    (projectile.hasInflictedConcussion ? projectile.inflictedConcussion.f : 0f) * damageShare,
                    (projectile.hasInflictedHeat ? projectile.inflictedHeat.f : 0f) * damageShare,
                    (projectile.hasInflictedStagger ? projectile.inflictedStagger.f : 0f) * damageShare,
                    projectile.hasInflictedBuildup ? projectile.inflictedBuildup.key : null,
                    (projectile.hasInflictedBuildup ? projectile.inflictedBuildup.amount : 0f) * damageShare);

                var body = projectileData.visual != null ? projectileData.visual.body : null;
                if (body != null)
                {
                    bool friendly = projectile.isOwnerAllied;
                    // Allied projectiles, or bodies without an enemy key, use the base key; the
                    // colour override is chosen the same way.
                    string bodyKey = friendly || string.IsNullOrEmpty(body.keyEnemy) ? body.key : body.keyEnemy;
                    if (!string.IsNullOrEmpty(bodyKey))
                    {
                        // The same limits as for fired projectiles keep fragments from turning invisible or huge.
                        var scale = new Vector3(Mathf.Clamp(body.scale.x, 0.75f, 4f), Mathf.Clamp(body.scale.y, 0.75f, 4f), Mathf.Clamp(body.scale.z, 0.5f, 4f));
                        ScheduledAttackSystem.AttachProjectileBodyAsset(fragment, bodyKey, scale, friendly || body.colorOverrideEnemy == null ? body.colorOverride : body.colorOverrideEnemy);
                    }
                }
            }

            // Reaching here counts as success even if every fragment creation failed.
            return true;
        }
    }
}
