/*
 * Tells a subsystem projectile's effects helper whether it is primed whenever the primed flag is
 * set or cleared. The helper receives the current flag value, so clearing the flag sends false.
 * The projectile time-to-live system clears the flag when a primed projectile expires, so expiry
 * is also passed on here.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectilePrimingLinkSystem : ReactiveSystem<CombatEntity>
    {
        private readonly IGroup<CombatEntity> projectileGroup;
        private readonly CombatContext combat;
        
        private List<CombatEntity> buffer = new List<CombatEntity>();
        
        public ProjectilePrimingLinkSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;

            projectileGroup = combat.GetGroup(CombatMatcher
                .AllOf(
                    CombatMatcher.AssetLink
                )
            );
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // AddedOrRemoved collects both transitions, which lets the helper hear about arming as
            // well as disarming.
            return context.CreateCollector(CombatMatcher.ProjectilePrimed.AddedOrRemoved());
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasDataLinkSubsystemProjectile && entity.hasAssetLink;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // The collected entities are copied into a per-instance list that is cleared first, so
            // entries from the previous run are not kept.
            buffer.Clear();
            buffer.AddRange(entities);

            for (int i = 0; i < buffer.Count; i++)
            {
                CombatEntity projectile = buffer[i];
                // The filter passes only projectiles that still have an asset link.
                AssetLinker a = projectile.assetLink.instance;
                // An asset without a projectile effects helper is skipped silently.
                if (a.fxHelperProjectile != null) a.fxHelperProjectile.OnPrimed(projectile.isProjectilePrimed);
            }
        }
    }
}
