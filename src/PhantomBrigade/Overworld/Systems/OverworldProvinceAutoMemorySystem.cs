/*
 * Reacts when an overworld entity gains a current province and, only for the player base, updates
 * a memory value on each player-faction pilot. Pilots whose home province matches the internal
 * name of the persistent entity linked to the base's current province get the value set to 1; all
 * others lose it.
 */
using System.Collections.Generic;

using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldProvinceAutoMemorySystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldProvinceAutoMemorySystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Collects entities when the current-province component is added; Execute then narrows
            // them to the player base.
            return context.CreateCollector(OverworldMatcher.ProvinceCurrent.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every collected entity passes here; the player-base check happens by id inside
            // Execute.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Auto-assign memories to pilots if certain conditions are completed
            foreach (var e in entities)
            {
                // Skip all but the player base
                if (e.id.id != IDUtility.playerBaseOverworld.id.id)
                    continue;

                // Update pilot origins
                var baseOriginInternalName = IDUtility.GetPersistentEntity(IDUtility.playerBaseOverworld.provinceCurrent.persistentID);
                var persistentContext = Contexts.sharedInstance.persistent;

                foreach (var pilotEntity in persistentContext.GetGroup(PersistentMatcher.PilotTag))
                {
                    // Pilots with no faction, with no origin, or in any faction other than the
                    // player's are left untouched and keep whatever memory they already hold.
                    if (pilotEntity.hasFaction && pilotEntity.faction.s == "Phantoms" && pilotEntity.hasPilotOrigin)
                    {
                        // If the base's province no longer matches a pilot's home province, the
                        // flag is removed on the next province change.
                        if (pilotEntity.pilotOrigin.homeProvince == baseOriginInternalName.nameInternal.s)
                        {
                            OverworldUtility.SetMemoryFloat(pilotEntity, "pilot_auto_originating_province", 1f);
                        }
                        else
                        {
                            OverworldUtility.RemoveMemoryFloat(pilotEntity, "pilot_auto_originating_province");
                        }
                    }
                }
            }
        }
    }
}
