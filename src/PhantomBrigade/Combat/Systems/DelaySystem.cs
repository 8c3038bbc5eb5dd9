/*
 * Counts down the delay value on combat entities by the simulation delta on each simulation time
 * update. An entity keeps the delay component only while time remains; once the countdown reaches
 * roughly zero the component is removed.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class DelaySystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private IGroup<CombatEntity> delays;
        /// <summary>
        /// Holds the group snapshot for each pass; GetEntities refills it each time.
        /// </summary>
        private List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public DelaySystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            delays = combat.GetGroup(CombatMatcher.Delay);
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }
        
        /// <summary>
        /// Every trigger runs Execute. The collected entities themselves are not used, only the
        /// context's delta.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float dt = combat.simulationDeltaTime.f;
            // Iterates a filled copy, so removing Delay below, which takes the entity out of the
            // group, does not change the list being walked.
            var delayedEntities = delays.GetEntities(entityBuffer);
            
            for (int i = 0; i < delayedEntities.Count; i++)
            {
                CombatEntity delayedEntity = delayedEntities[i];
                float delay = delayedEntity.delay.f;
                
                // The value is clamped at zero, and a roughly-zero result removes the component.
                // Example: a delay of 0.05 with dt 0.1 becomes 0 and is removed, while a delay of
                // 0.3 becomes 0.2 and is replaced.
                delay = Mathf.Max(0f, delay - dt);

                if (UtilityMath.RoughlyEqual(delay, 0f))
                {
                    delayedEntity.RemoveDelay();
                }
                else
                {
                    delayedEntity.ReplaceDelay(delay);
                }
            }
        }
    }
}
