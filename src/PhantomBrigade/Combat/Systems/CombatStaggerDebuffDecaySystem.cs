/*
 * Wears stagger debuffs down over simulated time. Each time the simulation clock changes, Execute
 * lowers every live debuff by elapsed time times the configured decay rate. A debuff is removed
 * when it reaches zero.
 */
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatStaggerDebuffDecaySystem : ReactiveSystem<CombatEntity>
    {
        CombatContext combat;

        readonly IGroup<CombatEntity> debuffGroup;
        readonly List<CombatEntity> entBuffer = new List<CombatEntity>();

        public CombatStaggerDebuffDecaySystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;

            debuffGroup = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.StaggerDebuff).NoneOf(CombatMatcher.Destroyed));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // SimulationTime changes when the clock advances, so this runs once per tick rather
            // than once per debuffed entity.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float delta = combat.simulationDeltaTime.f;
            float decayRate = DataShortcuts.sim.staggerDebuffDecay;

            // The group is copied into a buffer first, because removing or replacing the component
            // changes group membership during the loop.
            debuffGroup.GetEntities(entBuffer);
            foreach (CombatEntity entity in entBuffer)
            {
                float value = entity.staggerDebuff.amount;

                // For example, an amount of 1.0 with delta 0.1 and rate 2 becomes 0.8. An amount
                // of 0.15 with the same values gives -0.05 and is removed.
                float valueNew = value - delta * decayRate;
                if (valueNew <= 0f)
                {
                    entity.RemoveStaggerDebuff();
                }
                else
                {
                    entity.ReplaceStaggerDebuff(valueNew);
                }
            }
            entBuffer.Clear();
        }
    }
}
