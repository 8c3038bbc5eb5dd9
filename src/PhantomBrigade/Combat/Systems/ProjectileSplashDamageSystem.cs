/*
 * Performs a one-time area explosion when a destroyed projectile flagged for splash damage has
 * inflicted damage or concussion. The collector picks up entities matching the full set, and
 * Execute clears the splash flag first. Only primed projectiles then clear their primed flag,
 * spawn detonation and area effects at the destruction position, and pass the weapon's damage
 * radius to OverlapUtility.OnAreaOfEffectFromProjectile. Because the primed flag is cleared,
 * ProjectileProximityFuseSystem stops checking the projectile.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileSplashDamageSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private List<CombatEntity> buffer = new List<CombatEntity>();

        public ProjectileSplashDamageSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.AllOf(
                CombatMatcher.DataLinkSubsystemProjectile,
                CombatMatcher.ProjectileDestructionPosition, 
                CombatMatcher.Position,
                CombatMatcher.DamageSplash)
                .AnyOf(CombatMatcher.InflictedDamage, CombatMatcher.InflictedConcussion));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Components can change between collection and Execute, so the destruction position
            // and splash flag are checked again.
            return entity.hasProjectileDestructionPosition && entity.isDamageSplash;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var projectile = entities[i];
                // The flag is cleared even for unprimed projectiles, which then lose their splash
                // without any effect.
                projectile.isDamageSplash = false;

                if (projectile.isProjectilePrimed)
                {
                    projectile.isProjectilePrimed = false;

                    var dataIndexProjectile = projectile.dataLinkSubsystemProjectile.data;

                    var splashData = dataIndexProjectile != null ? dataIndexProjectile.splashDamage : null;
                    if (splashData != null)
                    {
                        var equipment = IDUtility.GetEquipmentEntity(projectile.parentPart.equipmentID);
                        var origin = projectile.projectileDestructionPosition.v;
                        // The radius comes from the parent equipment's cached stat and is used
                        // both for the area effect scale and the overlap query.
                        var spread = DataHelperStats.GetCachedStatForPart("wpn_damage_radius", equipment);

                        if (!string.IsNullOrEmpty(splashData.fxDetonation))
                        {
                            var fxDetonationPosition = origin;
                            // Detonation effect scale is clamped to 1..10 regardless of data.
                            var fxDetonationScale = Mathf.Clamp(splashData.fxDetonationScale, 1f, 10f);
                            AssetPoolUtility.ActivateInstance(splashData.fxDetonation, fxDetonationPosition, Vector3.forward, Vector3.one * fxDetonationScale);
                        }

                        if (!string.IsNullOrEmpty(splashData.fxArea))
                        {
                            var fxAreaPosition = origin;
                            // The area effect is scaled to the diameter, so a radius of 6 gives a
                            // uniform scale of 12.
                            var fxAreaScale = spread * 2f * Vector3.one;
                            AssetPoolUtility.ActivateInstance(splashData.fxArea, fxAreaPosition, Vector3.forward, fxAreaScale);
                        }

                        OverlapUtility.OnAreaOfEffectFromProjectile(projectile, spread);
                    }
                }
            }
        }
    }
}
