/*
 * Plays a unit's activation start or end audio whenever an equipment part's Active flag is added
 * or removed. The reactive collector gathers those flag changes and Filter keeps only live parts
 * that have both a primary activation subsystem and a parent unit. Execute then goes from part to
 * unit, to that unit's combat view, to the subsystem's activation audio block, skipping the part
 * if any link is missing.
 */
using System.Collections.Generic;

using UnityEngine;

using Entitas;
using Sirenix.OdinInspector;

using PhantomBrigade.Combat.View;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatEquipmentActivationSystem : ReactiveSystem<EquipmentEntity>
    {
        public CombatEquipmentActivationSystem(Contexts contexts) : base(contexts.equipment) { }

        protected override ICollector<EquipmentEntity> GetTrigger(IContext<EquipmentEntity> context)
        {
            // AddedOrRemoved makes this fire on both edges of the flag, so Execute reads isActive
            // to tell a start from an end.
            return context.CreateCollector(EquipmentMatcher.Active.AddedOrRemoved());
        }

        protected override bool Filter(EquipmentEntity entity)
        {
            return entity.isPart && entity.hasPrimaryActivationSubsystem && entity.hasPartParentUnit && !entity.isDestroyed;
        }

        protected override void Execute(List<EquipmentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                EquipmentEntity eqp = entities[i];

                // The owning unit is found by persistent ID and then mapped to its combat entity,
                // since only that entity carries the view.
                PersistentEntity unit = IDUtility.GetPersistentEntity(eqp.partParentUnit.persistentID);
                CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unit);
                if (unitCombat == null || !unitCombat.hasCombatView)
                    continue;

                // The null-conditional stops here when no equipment entity matches the subsystem
                // ID, so the part is skipped instead of throwing.
                DataContainerSubsystem sys = IDUtility.GetEquipmentEntity(eqp.primaryActivationSubsystem.equipmentID)?.dataLinkSubsystem.data;
                DataBlockSubsystemActivation_V2 msc = sys?.activationProcessed;
                if (msc == null || msc.audio == null)
                    continue;

                var view = unitCombat.combatView.view;
                if (view == null)
                    continue;
                GameObject go = view.gameObject;

                if (eqp.isActive)
                {
                    string e = msc.audio.onActivationStart;
                    if (!string.IsNullOrEmpty(e))
                    {
                        // The sound is linked to the unit's view transform, so it is placed on the
                        // unit rather than at a fixed point.
                        AudioUtility.CreateLinkedAudioEvent(e, go.transform);
                    }
                }
                else
                {
                    string e = msc.audio.onActivationEnd;
                    if (!string.IsNullOrEmpty(e))
                    {
                        AudioUtility.CreateLinkedAudioEvent(e, go.transform);
                    }
                }
            }
        }
    }
}
