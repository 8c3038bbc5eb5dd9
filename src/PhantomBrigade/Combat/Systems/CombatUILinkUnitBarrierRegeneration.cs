/*
 * Refreshes a unit's barrier display in the combat UI when it starts or stops regenerating, or
 * gains or loses barrier damage. Each triggered unit is mapped to its linked persistent entity,
 * and units without one are skipped.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitBarrierRegeneration : ReactiveSystem<CombatEntity>
    {
        public CombatUILinkUnitBarrierRegeneration(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Only units are handled; other combat entities carrying these components are ignored.
            return entity.isUnitTag;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Fires on add, replace or remove of either component, so the UI updates both when
            // regeneration begins and when it ends.
            return context.CreateCollector(CombatMatcher.AnyOf(CombatMatcher.BarrierRegenerating, CombatMatcher.BarrierDamaged).AddedOrRemoved());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var unitEntity = entities[i];
                PersistentEntity linkedPersistentUnitEntity = IDUtility.GetLinkedPersistentEntity(unitEntity);

                // A unit with no linked persistent entity gets no UI update.
                if (linkedPersistentUnitEntity != null)
                {
                    CIControllerCombat.OnUnitBarrierRegeneration(linkedPersistentUnitEntity);
                }
            }
        }
    }
}
