using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Offsets the health of one pilot taking part in the event (by actor key) or, with no actor
    /// key, of every player pilot. Health stays within the pilot's limit and never drops below 1
    /// unless death is allowed.
    /// </summary>
    [Serializable]
    public class ModifyPlayerPilotsHealth : IOverworldEventFunction
    {
        public int offset;
        public string actorKey;
        public bool allowDeath;

        public void Run(OverworldEntity target, DataContainerOverworldEvent eventData)
        {
            if (offset == 0)
                return;

            if (!string.IsNullOrEmpty(actorKey))
            {
                var overworld = Contexts.sharedInstance.overworld;
                Dictionary<string, int> actorPilots = overworld.hasEventInProgressActorPilots ? overworld.eventInProgressActorPilots.persistentIDs : null;
                if (actorPilots != null && actorPilots.TryGetValue(actorKey, out int pilotID))
                    ModifyHealth(IDUtility.GetPersistentEntity(pilotID));
                return;
            }

            foreach (var pilot in Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.PilotTag).GetEntities())
            {
                if (pilot.hasFaction && pilot.faction.s == Factions.player)
                    ModifyHealth(pilot);
            }
        }

        private void ModifyHealth(PersistentEntity pilot)
        {
            if (pilot == null || !pilot.isPilotTag || pilot.isDeceased || !pilot.hasPilotHealth || !pilot.hasPilotStats)
                return;

            float health = Mathf.Clamp(pilot.pilotHealth.f + offset, allowDeath ? 0f : 1f, pilot.pilotStats.healthLimit);
            pilot.ReplacePilotHealth(health);
            UnitUtilities.UpdatePilotConcussionInputs(pilot);
        }
    }
}
