/*
 * Adds one pilot request, for the faction of the persistent entity linked to the producer, to that
 * entity's virtual pilot group, and creates the group if it does not exist yet.
 */
using System.Collections.Generic;
using UnityEngine;

using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld
{
    public static class OverworldProductionEvent
    {
        public static void CreatePilot(OverworldEntity producer)
        {
            if (producer == null)
            {
                Debug.LogWarning("Failed to create a pilot due to no producer overworld entity being passed to the method");
                return;
            }
            
            PersistentEntity persistent = IDUtility.GetLinkedPersistentEntity(producer);
            if (persistent == null)
            {
                Debug.LogWarning("Failed to create a pilot due to no persistent entity being linked to the producer overworld entity");
                return;
            }
            
            DataBlockVirtualPilots description = new DataBlockVirtualPilots();
            description.countRandom = false;
            // Requests exactly one pilot, with random counts turned off.
            description.countMin = description.countMax = 1;
            // This assumes the linked persistent entity has a faction.
            description.faction = persistent.faction.s;
            
            if (persistent.hasVirtualPilotGroup)
            {
                // The existing list is changed in place, and then Replace is called so the
                // component change is registered.
                List<DataBlockVirtualPilots> overrideGroup = persistent.virtualPilotGroup.descriptions;
                overrideGroup.Add(description);
                persistent.ReplaceVirtualPilotGroup(overrideGroup);
            }
            else
            {
                List<DataBlockVirtualPilots> descriptions = new List<DataBlockVirtualPilots>();
                descriptions.Add(description);
                persistent.AddVirtualPilotGroup(descriptions);
            }
        }
    }
}
