/*
 * Flags a combat unit's actions as disposed, filtered by lock state and track. Each of the three
 * booleans widens the filter: with all of them true, every live action on either track goes, while
 * an action on neither track is never touched.
 */
using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitActionsDiscard : ICombatFunctionTargeted
    {
        public bool locked = true;
        public bool primary = true;
        public bool secondary = true;

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            var actionsExisting = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
            if (actionsExisting == null || actionsExisting.Count == 0)
                return;

            // The owner index is keyed by the combat entity id, so only this unit's actions are
            // visited.
            foreach (var actionStatus in actionsExisting)
            {
                // Ignore actions that are being destroyed

                if (actionStatus.isDisposed)
                    continue;

                // Ignore if lock state is preserved

                if (actionStatus.isLocked && !locked)
                    continue;

                // Ignore if track doesn't match filter

                if (actionStatus.isOnPrimaryTrack && primary)
                {
                    actionStatus.isDisposed = true;
                }
                else if (actionStatus.isOnSecondaryTrack && secondary)
                {
                    // Reached only when the primary branch did not fire, so a primary-track action
                    // with primary false is still disposed if it is also on the secondary track
                    // and secondary is true.
                    actionStatus.isDisposed = true;
                }
            }
        }
    }
}
