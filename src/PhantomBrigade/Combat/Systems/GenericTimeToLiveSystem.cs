/*
 * Counts down the remaining lifetime of non-projectile combat entities on each simulation time
 * change and marks each one destroyed once it reaches zero. The simulation time collector only
 * decides whether a tick runs. The entities that are counted down come from a separate group.
 * Projectiles are left out here because the projectile time-to-live system counts them down.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    public class GenericTimeToLiveSystem : ReactiveSystem<CombatEntity>
    {
        private readonly IGroup<CombatEntity> timeToLiveGroup;
        private readonly CombatContext combat;
        
        public GenericTimeToLiveSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            
            // Entities that are already destroyed drop out of this group, so they stop being
            // counted down. Entities with a subsystem projectile data link never enter it.
            timeToLiveGroup = combat.GetGroup(CombatMatcher
                .AllOf(
                    CombatMatcher.TimeToLive
                    )
                .NoneOf(
                    CombatMatcher.Destroyed,
                    CombatMatcher.DataLinkSubsystemProjectile
                    )
                );
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // The collector fires when the simulation time component is added or replaced. One
            // such change gives one countdown step for the whole group.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // The group is copied into the shared buffer first. Marking an entity destroyed
            // removes it from the group, and without the copy that would change the collection
            // while the loop walks it.
            List<CombatEntity> particles = timeToLiveGroup.GetEntities(entityBuffer);
            float time = combat.simulationTime.f;
            float deltaTime = combat.simulationDeltaTime.f;
            
            for (int i = 0; i < particles.Count; i++)
            {
                var p = particles[i];
                // Example: with 0.3 left and a delta of 0.5, the value becomes -0.2 and the entity
                // is destroyed on this tick. Zero also counts as expired.
                p.ReplaceTimeToLive(p.timeToLive.f - deltaTime);
                
                if (p.timeToLive.f <= 0f)
                {
                    p.isDestroyed = true;
                }
            }
        }
        
        /// <summary>
        /// The buffer is static, so every instance shares it. It is refilled on each tick instead
        /// of being allocated again.
        /// </summary>
        private static List<CombatEntity> entityBuffer = new List<CombatEntity>();
    }
}
