/*
 * Optionally clears a combat unit's existing actions, then schedules a list of new action
 * definitions for it. Existing actions are only flagged as disposed here, and the new ones go to
 * ScenarioUtility.CreateUnitActionsIE, which runs as a coroutine through Co.Run.
 */
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitActionsCreate : ICombatFunctionTargeted
    {
        public bool discardExisting = true;
        public List<DataBlockScenarioUnitChangeAction> actions = new List<DataBlockScenarioUnitChangeAction>();

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            if (discardExisting)
            {
                var actionsExisting = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
                if (actionsExisting != null)
                {
                    foreach (var actionStatus in actionsExisting)
                    {
                        if (actionStatus == null || actionStatus.isDestroyed || actionStatus.isDisposed)
                            continue;

                        actionStatus.isDisposed = true;
                    }
                }
            }

            // The discard above has already happened, so an empty list with discardExisting true
            // still clears the unit's actions.
            if (actions == null || actions.Count == 0)
                return;

            Co.Run(ScenarioUtility.CreateUnitActionsIE(unitCombat, unitPersistent, actions));
        }
    }
}
