/*
 * Applies a radial impact to the combat area when a destroyed projectile flagged for impact splash
 * has inflicted impact. For each collected projectile it clears the flag and reads the impact
 * radius from the parent equipment's stats. It then passes the destruction position, inflicted
 * impact value, radius and exponent to the scene's area manager. The exponent comes from the
 * projectile's splash impact data or defaults to 2.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileSplashImpactSystem : ReactiveSystem<CombatEntity>
    {
        public ProjectileSplashImpactSystem(Contexts contexts) : base(contexts.combat)
        {
            
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.AllOf(
                CombatMatcher.DataLinkSubsystemProjectile,
                CombatMatcher.ProjectileDestructionPosition, 
                CombatMatcher.InflictedImpact, 
                CombatMatcher.ImpactSplash));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Components can change between collection and Execute, so the destruction position
            // and flag are checked again.
            return entity.hasProjectileDestructionPosition && entity.isImpactSplash;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            var areaManager = CombatSceneHelper.ins.areaManager;
            for (int i = 0; i < entities.Count; i++)
            {
                var projectile = entities[i];

                var dataProjectile = projectile.dataLinkSubsystemProjectile.data;

                // Clearing the flag keeps a later match from applying the impact a second time.
                projectile.isImpactSplash = false;

                var equipment = IDUtility.GetEquipmentEntity(projectile.parentPart.equipmentID);
                var spread = DataHelperStats.GetCachedStatForPart("wpn_impact_radius", equipment);
                // The origin is the recorded destruction position, not the current Position
                // component.
                var origin = projectile.projectileDestructionPosition.v;
                var exponent = dataProjectile.splashImpact != null ? dataProjectile.splashImpact.exponent : 2f;
                var impactNormalized = projectile.inflictedImpact.f;

                int impactSessionID;
                areaManager.ApplyDamageToRadius(origin, impactNormalized, spread, exponent, out impactSessionID);
            }
        }
    }
}
