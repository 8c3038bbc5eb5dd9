/*
 * Reacts to changes in a unit's scenario tags while in combat. For each unit it refreshes overlays
 * and world markers, and switches the target light on its combat view to match whether the tags
 * are displayed. It redraws the composite status and, when the unit has a linked persistent
 * entity, redraws the selection view and raises the "on_tag_change" part event. The unit tabs are
 * redrawn once per batch.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitScenarioTagSystem : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;

        public CombatUnitScenarioTagSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.UnitScenarioTags.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.isUnitTag;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // The whole batch, tab redraw included, is skipped outside combat.
            if (!IDUtility.IsGameState("combat"))
                return;

            foreach (var entity in entities)
            {
                CIHelperOverlays.OnUnitTagChange(entity);
                CIHelperWorldMarkers.OnUnitChange(entity);

                if (entity.hasCombatView)
                {
                    // Only units with a combat view have a light to toggle.
                    var lightManager = entity.combatView.view.visualManager.GetLightManager();
                    var isLightOn = ScenarioUtility.IsUnitTagDisplayed(entity);
                    lightManager.OnTargetLight(isLightOn);
                }

                CIViewCombatCompositeStatus.ins.RedrawUnit(entity);

                var persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
                if (persistentEntity != null)
                {
                    CIControllerCombat.OnRedrawIfSelected(persistentEntity);
                    // Part event hooks run only for units that have a persistent twin.
                    EquipmentUtility.OnPartEventGeneral(persistentEntity, "on_tag_change");
                }
            }

            // Runs once after the loop, not once per unit.
            CIViewCombatMode.ins.RedrawUnitTabs();
        }
    }
}
