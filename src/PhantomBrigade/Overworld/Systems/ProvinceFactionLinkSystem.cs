/*
 * When a province-tagged persistent entity gains or changes its faction, this system recomputes
 * the province's access status from its neighbors. It then sends the new faction to the input
 * lists, the overlays renderer and the root view. AccessStatus is written only when the value
 * differs, which is what triggers ProvinceAccessLinkSystem. If this province is the player base's
 * current one, the scene helper's faction is refreshed and pinged.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class ProvinceFactionLinkSystem : ReactiveSystem<PersistentEntity>
    {
        public ProvinceFactionLinkSystem(Contexts contexts) : base(contexts.persistent) { }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.Faction.Added());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isProvinceTag;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                var eOverworld = e.GetLinkedOverworldEntity();
                var provinceData = eOverworld.dataLinkOverworldProvince.data;
                string provinceKey = provinceData.key;
                int provinceID = eOverworld.id.id;

                string factionKey = e.faction.s;
                bool friendly = CombatUIUtility.IsFactionFriendly(factionKey);

                // Checking if province is isolated from the rest of the world
                var dataNeighbors = provinceData.neighbourData;
                int countNeighbors = dataNeighbors.Count;
                bool addAccessibility = true;
                bool hideAccessibility = true;
                if (!friendly && countNeighbors > 0)
                {
                    int countNeighborsFriendly = 0;

                    // Neighbor keys are overworld IDs. Neighbors that cannot be resolved are
                    // skipped and do not count toward the match total.
                    foreach (var kvp in dataNeighbors)
                    {
                        var neighborOverworld = IDUtility.GetOverworldEntity(kvp.Key);
                        if (neighborOverworld != null)
                        {
                            var neighborPersistent = neighborOverworld.GetLinkedPersistentEntity();
                            // Counts neighbors that share this province's exact faction key, not
                            // those the player considers friendly. Each neighbor's persistent
                            // entity is assumed to have a faction.
                            if (neighborPersistent.faction.s == factionKey)
                            {
                                countNeighborsFriendly += 1;
                                addAccessibility = false;
                            }
                        }
                    }

                    // Check if all neighbors belong to the same faction
                    if (countNeighborsFriendly == provinceData.neighbourData.Count)
                    {
                        hideAccessibility = false;
                    }
                }

                // Final access status classification:
                // 0 - normal, 1 - hidden, 2 - ally area (no access)
                // Updated on faction change
                int accessStatus = 0;
                // Traced examples: a friendly province, or one with no neighbors, gives 1. A
                // hostile province whose 4 neighbors all share its faction gives 0; with only 3 of
                // 4 matching, it gives 1.
                if (hideAccessibility) 
                    accessStatus = 1;
                else if (addAccessibility) 
                    accessStatus = 2;
                
                // The entity must already have AccessStatus. Replacing only on change keeps
                // ProvinceAccessLinkSystem from firing with an unchanged value.
                if (e.accessStatus.i != accessStatus)
                {
                    e.ReplaceAccessStatus(accessStatus);
                }

                // Update input manager lists
                WorldUIOverworld.OnProvinceFactionChanged(provinceData, factionKey);

                // Update color overlay in scene
                CIViewOverworldOverlays.ins.OnFactionChange(provinceID, factionKey);

                CIViewOverworldRoot.ins.OnProvinceFactionChange(provinceKey, factionKey);

                // Detect if province matches player's current
                var baseEntity = IDUtility.playerBaseOverworld;
                // Requires the player base overworld entity to exist.
                if (baseEntity.hasProvinceCurrent && baseEntity.provinceCurrent.persistentID == e?.id.id)
                {
                    OverworldSceneHelper.ins.SetProvinceCurrentFaction(factionKey);
                    OverworldSceneHelper.ins.PingProvinceCurrent(false);
                }
            }
        }
    }
}
