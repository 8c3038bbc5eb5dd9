/*
 * Redraws a unit's integrity display when one of its parts changes normalized integrity or
 * barrier. It reacts to part equipment entities, finds the owning persistent unit through the
 * part's parent link, and updates the combat controller, the overlays and the composite status for
 * that unit and socket. Nothing is drawn while combat is loading.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitIntegrity : ReactiveSystem<EquipmentEntity>
    {
        public CombatUILinkUnitIntegrity(Contexts contexts) : base(contexts.equipment)
        {
        }

        protected override bool Filter(EquipmentEntity entity)
        {
            // Only parts that know their parent unit can be routed to a unit display.
            return entity.isPart && entity.hasPartParentUnit;
        }

        protected override ICollector<EquipmentEntity> GetTrigger(IContext<EquipmentEntity> context)
        {
            return context.CreateCollector(EquipmentMatcher.AnyOf(EquipmentMatcher.IntegrityNormalized, EquipmentMatcher.BarrierNormalized).AddedOrRemoved());
        }

        protected override void Execute(List<EquipmentEntity> entities)
        {
            // Changes made while combat is loading are skipped, and the cleared collector does not
            // keep them.
            if (Contexts.sharedInstance.persistent.isCombatLoading)
                return;

            for (int i = 0; i < entities.Count; i++)
            {
                var equipmentEntity = entities[i];

                // The socket names which part slot of the unit changed.
                string socketUnitLinked = equipmentEntity.partParentUnit.socket;
                PersistentEntity unitEntity = IDUtility.GetPersistentEntity(equipmentEntity.partParentUnit.persistentID);

                if (unitEntity != null)
                {
                    // A unit with several changed parts is redrawn once for each of them.
                    CIControllerCombat.OnUnitIntegrityUpdate(unitEntity, socketUnitLinked);
                    CIHelperOverlays.OnUnitIntegrityUpdate(unitEntity, socketUnitLinked, equipmentEntity);
                    CIViewCombatCompositeStatus.ins.RedrawUnitState(unitEntity);
                }
            }
        }
    }
}
