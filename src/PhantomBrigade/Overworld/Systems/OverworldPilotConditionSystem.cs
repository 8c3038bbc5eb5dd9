/*
 * Watches pilot health on persistent pilot entities and handles death. A health value at or below
 * zero marks the pilot deceased and requests a combat readiness check. It also opens a
 * confirmation dialog naming the pilot. The deceased flag keeps a pilot from triggering the dialog
 * again on later health changes.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using UnityEngine;
using System.Collections.Generic;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPilotConditionSystem : ReactiveSystem<PersistentEntity>
    {
        private PersistentContext persistent;
        private CombatContext combat;

        public OverworldPilotConditionSystem(Contexts contexts) : base(contexts.persistent)
        {
            persistent = contexts.persistent;
            combat = contexts.combat;
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.PilotHealth);
        }

        protected override bool Filter(PersistentEntity entity)
        {
            // Only live pilot-tagged entities that still carry a health component are processed.
            return entity.hasPilotHealth && !entity.isDestroyed && entity.isPilotTag;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            foreach (var e in entities)
            {
                // Health of exactly zero counts as death, as does any negative value.
                if (e.hasPilotHealth && e.pilotHealth.f <= 0f && !e.isDeceased)
                {
                    e.isDeceased = true;
                    persistent.isPlayerCombatReadinessChecked = true;

                    // The pilot identification text supplies the name at the front of the dialog
                    // title; the description output is not used.
                    string abilityName; string abilityDesc; TextUtility.GetPilotIdentificationText(e, out abilityName, out abilityDesc);

                    string titleMsg = abilityName + " - " + Txt.Get("ui_overworld", "event_pilot_deceased", false);
                    string descMsg = Txt.Get("ui_overworld", "event_pilot_deceased_desc", false);
                    CIViewDialogConfirmation.ins.Open(titleMsg, descMsg);
                }
            }
        }
    }
}
