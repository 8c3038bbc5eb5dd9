/*
 * Detonates primed projectiles that carry a proximity fuse when they come within fuse distance of
 * a reference point and, for non-exclusive fuses, of any opposing combat unit. It runs whenever
 * simulation time changes and iterates its own group of fused projectiles. GetFuseReferencePos
 * picks the reference point and is also called by ProjectileGuidedControlSystem's debug drawing.
 * Triggering clears the fuse flag, which takes the projectile out of this group, and then either
 * reschedules delayed fragmentation or calls ProjectileUtility.TriggerProjectile.
 * ProjectileSplashDamageSystem clears the primed flag, after which this system ignores the
 * projectile.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileProximityFuseSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private readonly IGroup<CombatEntity> group;
        List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public ProjectileProximityFuseSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;

            // Facing is not required here; without it the reference lookup returns zero and
            // reports no entity target.
            group = combat.GetGroup(CombatMatcher.AllOf(
                CombatMatcher.Position,

                CombatMatcher.DataLinkSubsystemProjectile,
                CombatMatcher.ProjectileProximityFuse)
                .AnyOf(
                CombatMatcher.ProjectileTargetEntity,
                CombatMatcher.ProjectileTargetPosition
                ));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        /// <summary>
        /// The reference point is chosen in priority order: the guidance target position, then the
        /// target entity's center point, then the plain target position, falling back to a point
        /// 100 units ahead along facing. A null projectile, or one missing Position or Facing,
        /// returns zero with entityTarget false.
        /// </summary>
        public static Vector3 GetFuseReferencePos(CombatEntity projectile, out bool entityTarget)
        {
            entityTarget = false;
            if (projectile == null || !projectile.hasPosition || !projectile.hasFacing)
                return Vector3.zero;

            var pos = projectile.position.v + projectile.facing.v * 100f;

            if (projectile.hasProjectileGuidanceTargetPosition)
                pos = projectile.projectileGuidanceTargetPosition.v;
            else if (projectile.hasProjectileTargetEntity)
            {
                var targetEntity = IDUtility.GetCombatEntity(projectile.projectileTargetEntity.combatID);
                // A target that is dashing or in a melee action is not tracked, and the point
                // stays at the forward fallback.
                if (targetEntity != null && !targetEntity.hasCurrentDashAction && !targetEntity.hasCurrentMeleeAction)
                    pos = targetEntity.GetCenterPoint();
            }
            else if (projectile.hasProjectileTargetPosition)
                pos = projectile.projectileTargetPosition.v;

            // This is set from the presence of a target entity alone, even when the point came
            // from the guidance target or the fallback.
            if (projectile.hasProjectileTargetEntity)
                entityTarget = true;

            return pos;
        }
        protected override void Execute(List<CombatEntity> entities)
        {
            var entities2 = group.GetEntities(entityBuffer);

            float dt = combat.simulationDeltaTime.f;
            float gameTime = combat.simulationTime.f;

            for (int i = 0; i < entities2.Count; i++)
            {
                var projectile = entities2[i];
                // Unprimed projectiles are skipped entirely.
                if (!projectile.isProjectilePrimed)
                    continue;

                var dataProjectile = projectile.dataLinkSubsystemProjectile.data;
                if (dataProjectile == null || dataProjectile.fuseProximity == null)
                    continue;

                var projectilePos = projectile.position.v;
                var distance = dataProjectile.fuseProximity.distance;
                // Squared comparison avoids a square root: a distance of 5 gives 25, so a point 4
                // away (16) triggers.
                var distanceSqr = distance * distance;

                var refPos = ProjectileProximityFuseSystem.GetFuseReferencePos(projectile, out var entityTarget);
                // The target-point check needs an entity target unless the fuse allows triggering
                // without one.
                if (entityTarget || dataProjectile.fuseProximity.triggerWithoutEntity)
                {
                    var pointDifferenceSqr = (refPos - projectilePos).sqrMagnitude;
                    if (pointDifferenceSqr < distanceSqr)
                    {
                        if (DataShortcuts.sim.logProjectileStatus)
                        {
                            Debug.DrawLine(projectilePos, refPos, Color.yellow, 10f);
                            Debug.LogWarning($"Destroying projectile {IDUtility.ToLog(projectile)} due to proximity fuse triggering at distance {Mathf.Sqrt(pointDifferenceSqr)}");
                        }
                        // Clearing the fuse flag drops the projectile from this system's group on
                        // later passes.
                        projectile.isProjectileProximityFuse = false;
                        if (dataProjectile.fragmentationDelayed != null && projectile.hasFragmentationTime)
                            projectile.ReplaceFragmentationTime(gameTime + UnityEngine.Random.Range(0f, 0.05f));
                        else
                            ProjectileUtility.TriggerProjectile(projectile, ProjectileTriggerSource.Fuse);
                    }
                }

                // Non-exclusive fuses also scan combat participant units, regardless of what the
                // projectile targets.
                if (!dataProjectile.fuseProximity.targetExclusive)
                {
                    var projectileAllied = projectile.isOwnerAllied;
                    var units = ScenarioUtility.GetCombatParticipantUnitsCombat();
                    foreach (var unit in units)
                    {
                        if (unit.hasCurrentDashAction || unit.hasCurrentMeleeAction)
                            continue;

                        var unitIsFriendly = CombatUIUtility.IsUnitFriendly(unit);
                        // Units on the projectile owner's side are skipped; the unit's friendly
                        // flag is compared to the projectile's allied flag.
                        if (unitIsFriendly == projectileAllied)
                            continue;

                        var pointDifferenceSqr = (unit.position.v - projectilePos).sqrMagnitude;
                        if (pointDifferenceSqr < distanceSqr)
                        {
                            if (DataShortcuts.sim.logProjectileStatus)
                            {
                                Debug.DrawLine(projectilePos, refPos, Color.yellow, 10f);
                                Debug.LogWarning($"Destroying projectile {IDUtility.ToLog(projectile)} due to proximity fuse triggering at distance {Mathf.Sqrt(pointDifferenceSqr)}");
                            }
                            projectile.isProjectileProximityFuse = false;
                            if (dataProjectile.fragmentationDelayed != null && projectile.hasFragmentationTime)
                                projectile.ReplaceFragmentationTime(gameTime);
                            else
                                ProjectileUtility.TriggerProjectile(projectile, ProjectileTriggerSource.Fuse);
                        }
                    }
                }
            }
        }
    }
}
