/*
 * Counts down the lifetime of subsystem projectiles on each simulation time change. When one runs
 * out, it is triggered through ProjectileUtility with the expiration source and its primed flag is
 * cleared. It covers exactly the projectiles that the generic time-to-live system leaves out.
 * Projectiles that are destroyed or already have a destruction position are excluded.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileTimeToLiveSystem : ReactiveSystem<CombatEntity>
    {
        private readonly IGroup<CombatEntity> timeToLiveGroup;
        private readonly CombatContext combat;

        private List<CombatEntity> buffer = new List<CombatEntity>();
        
        public ProjectileTimeToLiveSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            
            // Once a projectile has a destruction position or is destroyed, it leaves this group
            // and is no longer counted down.
            timeToLiveGroup = combat.GetGroup(CombatMatcher
                .AllOf(
                    CombatMatcher.TimeToLive,
                    CombatMatcher.DataLinkSubsystemProjectile
                    )
                .NoneOf(
                    CombatMatcher.Destroyed,
                    CombatMatcher.ProjectileDestructionPosition
                )
                );
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // The group is copied into the instance's buffer first, so triggering a projectile can
            // change its components without altering the list being walked.
            List<CombatEntity> particles = timeToLiveGroup.GetEntities(buffer);
            float time = combat.simulationTime.f;
            float deltaTime = combat.simulationDeltaTime.f;
            
            for (int i = 0; i < particles.Count; i++)
            {
                var p = particles[i];
                // Example: with 0.1 left and a delta of 0.25, the value becomes -0.15, and the
                // projectile is triggered by expiration on this tick.
                p.ReplaceTimeToLive(p.timeToLive.f - deltaTime);

                if (p.timeToLive.f <= 0f)
                {
                    ProjectileUtility.TriggerProjectile(p, ProjectileTriggerSource.Expiration);

                    // Clearing the flag removes the ProjectilePrimed component. The priming link
                    // system collects that removal and calls the effects helper with false.
                    if (p.isProjectilePrimed)
                        p.isProjectilePrimed = false;
                }
            }
        }
    }
}
