/*
 * Refreshes a unit's resource overlay when its Heat component is added, replaced or removed. Each
 * triggered unit is mapped to its linked persistent entity, and units without one are skipped.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitHeat : ReactiveSystem<CombatEntity>
    {
        public CombatUILinkUnitHeat(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.isUnitTag;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Any heat change, including removal, triggers a redraw.
            return context.CreateCollector(CombatMatcher.Heat.AddedOrRemoved());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var unitEntity = entities[i];
                PersistentEntity linkedPersistentUnitEntity = IDUtility.GetLinkedPersistentEntity(unitEntity);

                if (linkedPersistentUnitEntity != null)
                {
                    // The overlay takes the persistent entity, not the combat one.
                    CIHelperOverlays.OnUnitResourcesUpdate(linkedPersistentUnitEntity);
                }
            }
        }
    }
}
