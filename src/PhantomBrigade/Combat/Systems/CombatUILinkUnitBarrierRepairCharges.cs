/*
 * Tells the combat UI controller when a persistent unit's barrier repair charges change, passing
 * the unit itself.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitBarrierRepairCharges : ReactiveSystem<PersistentEntity>
    {
        public CombatUILinkUnitBarrierRepairCharges(Contexts contexts) : base(contexts.persistent)
        {
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            // A plain matcher collects on add, which in Entitas also covers replace; removing the
            // component does not trigger this system.
            return context.CreateCollector(PersistentMatcher.UnitBarrierRepairCharges);
        }

        protected override bool Filter(PersistentEntity entity)
        {
            // Only unit entities are passed on to the UI.
            return entity.isUnitTag;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            foreach (var unitEntity in entities)
            {
                CIControllerCombat.OnBarrierRepairChargeChange(unitEntity);
            }
        }
    }
}
