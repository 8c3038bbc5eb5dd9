/*
 * Sets a unit's pilot health to the pilot's concussion threshold, or to 1 when the pilot has no
 * concussion inputs. Units without a combat entity or pilot, and pilots already knocked out, are
 * left alone.
 */
using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitPilotConcuss : ICombatFunctionTargeted
    {
        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            PersistentEntity pilot = IDUtility.GetLinkedPilot(unitCombat.GetLinkedPersistentEntity());
            if (pilot == null)
                return;

            if (pilot.isKnockedOut)
                return;

            float valuePilotConcussionThreshold = pilot.hasPilotConcussionInputs ? pilot.pilotConcussionInputs.concussionThreshold : 1f;

            pilot.ReplacePilotHealth(valuePilotConcussionThreshold);
        }
    }
}
