/*
 * Reacts to changes in a pilot's health during combat. It knocks the pilot out once health reaches
 * the concussion threshold and marks the pilot deceased once health reaches zero. Each matching
 * pilot is traced through its persistent parent unit to that unit's combat entity.
 * ApplyConcussionEffect then disables the unit, stuns it in the simulation and updates the
 * overlays, markers, unit tabs and event log. Both checks run in a single pass, so one large hit
 * can trigger both.
 */
using System.Collections.Generic;

using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatPilotConditionSystem : ReactiveSystem<PersistentEntity>
    {
        PersistentContext persistent;
        CombatContext combat;

        public CombatPilotConditionSystem(Contexts contexts) : base(contexts.persistent)
        {
            persistent = contexts.persistent;
            combat = contexts.combat;
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            // With no group event given, the collector fires when PilotHealth is added and also
            // when it is replaced, so every health change is picked up.
            return context.CreateCollector(PersistentMatcher.PilotHealth);
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.hasPilotHealth && !entity.isDestroyed && entity.isPilotTag;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            foreach (PersistentEntity pilot in entities)
            {
                // Pilots without a parent link or concussion inputs are skipped, with no UI
                // refresh.
                if (pilot.hasEntityLinkPersistentParent && pilot.hasPilotHealth && pilot.hasPilotConcussionInputs)
                {
                    PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(pilot.entityLinkPersistentParent.persistentID);
                    CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
                    if (unitPersistent != null && unitCombat != null)
                    {
                        // knockout on a check with downtime
                        // raise dead flag but don't strip other pilots, do that in an action

                        float hp = pilot.pilotHealth.f;
                        // Health at or below this threshold counts as a concussion. For example,
                        // with a threshold of 20, a drop from 35 to 18 knocks the pilot out, and a
                        // drop to 0 also marks them deceased in the same pass.
                        float hpCon = pilot.pilotConcussionInputs.concussionThreshold;
                        bool update = false;
                        // isKnockedOut is set only after ApplyConcussionEffect's guards pass, so
                        // for a non-functional unit or a turret this check runs again on later
                        // health changes.
                        if (hp <= hpCon && !pilot.isKnockedOut)
                        {
                            ApplyConcussionEffect(unitCombat, unitPersistent, pilot);
                            update = true;
                        }

                        if (hp <= 0f && !pilot.isDeceased)
                        {
                            pilot.isDeceased = true;
                            update = true;
                        }

                        // The UI refresh runs even when nothing changed, and the flag tells the
                        // controller whether a knockout or death happened.
                        CIControllerCombat.OnPilotUpdate(unitPersistent, update);
                        CIHelperOverlays.OnUnitPilotUpdate(unitPersistent);
                    }
                }
            }
        }

        private void ApplyConcussionEffect(CombatEntity unitCombat, PersistentEntity unitPersistent, PersistentEntity pilot)
        {
            // A unit that is already non-functional, or a pilot who has ejected or is already out,
            // gets no second knockout.
            if (!unitPersistent.isFunctional || pilot.isEjected || pilot.isKnockedOut)
                return;
            if (unitPersistent.dataLinkUnitBlueprint.data.classTag == UnitClassKeys.turret)
                return; // doesn't work with the current style of the turret pilot

            unitPersistent.isFunctional = false;
            pilot.isKnockedOut = true;

            int unitID = unitCombat.id.id;
            CIHelperOverlays.OnPilotKnockout(unitID);
            CIHelperWorldMarkers.OnUnitVisibilityChanged(unitID, false);
            CIViewCombatMode.ins.RedrawUnitTabs();
            // The concussion action is stamped with the current simulation time, so it starts at
            // the moment the knockout happens.
            ActionUtility.ConcussEntity(unitCombat, "back", combat.simulationTime.f, true, true);
            CIViewCombatEventLog.AddMessageEventUnit(unitCombat, Txt.Get("ui_combat", "overlay_flag_concussed"));
        }
    }
}
