/*
 * Removes combat presentation and planning state from a unit once it is wrecked. For each newly
 * wrecked, non-destroyed unit with a combat view and live GameObject, it plays destruction visuals
 * and drops the prediction time horizon. It updates collision handling and clears world markers
 * and planned target and path lines. It then queues a scenario refresh, updates the timeline when
 * the unit was selected, logs the destruction and removes all statuses.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitWreckingSystem : ReactiveSystem<PersistentEntity>
    {
        private readonly GameContext game;
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;

        public CombatUnitWreckingSystem(Contexts contexts) : base(contexts.persistent)
        {
            game = contexts.game;
            combat = contexts.combat;
        }

        /// <summary>
        /// A unit is queued only when the Wrecked component is added to its persistent entity.
        /// </summary>
        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            // check units that haven't been destroyed AND got wrecked
            return context.CreateCollector(PersistentMatcher.Wrecked.Added());
        }
        
        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isUnitTag && entity.isWrecked && !entity.isDestroyed;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            // Read once before the loop; invalidID is used when nothing is selected.
            int selectedUnitID = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;

            for (int i = 0; i < entities.Count; i++)
            {
                PersistentEntity unitPersistent = entities[i];
                CombatEntity unit = unitPersistent.GetLinkedCombatEntity();
                // Units without a combat entity or view are skipped entirely, so none of the
                // cleanup below, status removal included, runs for them.
                if (unit == null || !unit.hasCombatView)
                    continue;

                CombatView unitView = unit.combatView.view;
                if (unitView == null || unitView.gameObject == null)
                    continue;

                var unitVisualManager = unitView.visualManager;

                // Hidden units skip only the destruction visuals; every other step still runs.
                if (!unit.isHidden)
                {
                    unitVisualManager.OnUnitDestruction();
                }

                if (unit.hasPredictionTimeHorizon)
                {
                    unit.RemovePredictionTimeHorizon();
                }

                UnitUtilities.OnHandleInactiveUnitCollision(unit);
                CIHelperWorldMarkers.OnUnitRemoval(unit.id.id);
                CIHelperVectorLines.OnPlannedTargetsRemoval(unit.id.id);
                CIHelperVectorLines.OnPlannedPathsRemoval(unit.id.id);

                // Queued once for each wrecked unit, unlike the part wrecking pass, which queues
                // one refresh per batch.
                CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnUnitDisabled);

                if (unit.id.id == selectedUnitID)
                {
                    // The match uses the combat ID, but the timeline is given the persistent ID.
                    CIViewCombatTimeline.ins.OnSelectedUnitChange(unitPersistent.id.id);
                }

                CIViewCombatEventLog.AddMessageEventUnit(unit, Txt.Get("ui_combat", "overlay_flag_destroyed"));
                // Statuses are cleared last, after the destruction message is logged.
                UnitStatusUtility.RemoveAllStatus(unit);
            }
        }
    }
}
