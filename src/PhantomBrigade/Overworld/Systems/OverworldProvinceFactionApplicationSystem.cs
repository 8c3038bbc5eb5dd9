/*
 * Reacts to faction-application requests placed on province entities. For each request it copies
 * the target faction and flags, then removes the request. When the faction is the player's, it
 * first destroys eligible invader entities from that province, leaving convoys in place. It then
 * walks the province's static residents and reassigns their persistent faction, optionally logging
 * each takeover. On a complete player capture it also marks residents known and recognized and
 * strips their inventories and recapture progress. After all requests, two flags on the overworld
 * context trigger a refresh of base abilities.
 */
using System.Collections.Generic;
using System.Linq;

using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using System.Text;
using Debug = UnityEngine.Debug;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldProvinceFactionApplicationSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;
        readonly PersistentContext persistent;

        public IGroup<OverworldEntity> provinceGroup;
        IGroup<OverworldEntity> convoys;
        IGroup<OverworldEntity> patrols;
        IGroup<OverworldEntity> destructibleEntities;

        StringBuilder sb = new StringBuilder();

        public OverworldProvinceFactionApplicationSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            persistent = contexts.persistent;
            provinceGroup = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldProvince));

            convoys = contexts.overworld.GetGroup(OverworldMatcher.AllOf(
                OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.ConvoySquad, OverworldMatcher.Position).
                NoneOf(OverworldMatcher.Destroyed));
            patrols = contexts.overworld.GetGroup(OverworldMatcher.AllOf(
                OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.PatrolSquad, OverworldMatcher.Position).
                NoneOf(OverworldMatcher.Destroyed));
            // Overworld entities that are not destroyed and have a blueprint link and a position;
            // this is the pool CleanupEnemyDestructibleEntities scans.
            destructibleEntities = contexts.overworld.GetGroup(OverworldMatcher.AllOf(
                OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.Position).NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Fires when a province entity gets a faction-application request.
            return context.CreateCollector(OverworldMatcher.ProvinceFactionApplicationRequest.Added());
        }

        /// <summary>
        /// Re-checks that the request is still present, because the collector can hold an entity
        /// whose request was removed before this system ran.
        /// </summary>
        protected override bool Filter(OverworldEntity entity)
        {
            // Filter by request for faction update attached to this entity
            return entity.hasProvinceFactionApplicationRequest;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                OverworldEntity e = entities[i];
                
                IDUtility.GetLinkedPersistentEntity(e);
                // The province's data key serves as its internal name, both for matching enemy
                // origins in cleanup and for looking up residents.
                string key = e.dataLinkOverworldProvince.data.key;
                int id = e.id.id;
                string faction = e.provinceFactionApplicationRequest.faction;
                bool complete = e.provinceFactionApplicationRequest.complete;
                // Request values are copied into locals because the request component is removed
                // before they are used.
                bool log = e.provinceFactionApplicationRequest.log;

                // Only the exact string "Phantoms" counts as a player capture; any other value,
                // including "Invaders", takes the non-player path.
                bool factionByPlayer = faction == "Phantoms";

                // Remove request so faction application doesn't repeat
                e.RemoveProvinceFactionApplicationRequest();

                // If the faction is player then enemy entities are cleaned up/destroyed on the spot
                if (factionByPlayer)
                {
                    // Passing false spares invader convoys, so only non-convoy invader entities
                    // from this province are destroyed.
                    CleanupEnemyDestructibleEntities(key, false);
                }

                // Find a group of residents with and without villages and apply faction changes accordingly
                UpdateControlOfProvinceResidents(key, faction, complete, log);
            }

            // Update abilities dependent on province faction
            overworld.isBaseAbilitiesUnlockedRefresh = true;
            // Both refresh flags are raised once, after all requests in the batch are handled,
            // rather than once per province.
            overworld.isBaseAbilitiesAvailableRefresh = true;
        }

        // Populates the list of residents for this province(where faction can be applied), applies faction to them
        // - complete (Control Official Order) - must be set in order to apply the new faction to all parts of settlements (town and village have different faction traits by default);
        //                                       otherwise the assumption is reinforcement wave or similar low-level action that flips random residents but not whole settlements
        private void UpdateControlOfProvinceResidents(string internalProvinceName, string faction, bool complete, bool log)
        {
            bool factionByPlayer = faction == "Phantoms";
            // Residents come from the static-resident index keyed by province internal name.
            // Residents with no blueprint link, no linked persistent entity, or that are the
            // player base are skipped.
            var residents = overworld.GetEntitiesWithProvinceResidentStatic(internalProvinceName);
            foreach (var residentEntity in residents)
            {
                if (residentEntity.hasDataLinkOverworldEntityBlueprint)
                {
                    var persistentEntity = IDUtility.GetLinkedPersistentEntity(residentEntity);
                    if (persistentEntity != null && !persistentEntity.isPlayerBase)
                    {
                        string factionOld = persistentEntity.faction.s;
                        var ownerData = residentEntity.dataLinkOverworldEntityBlueprint.data;

                        // For example, a non-complete player request, such as a reinforcement
                        // wave, only flips residents whose blueprint has
                        // factionChangesWithProvince. A complete request, or any non-player
                        // faction, may flip every resident.
                        bool canJoinControlProcess = complete || factionByPlayer == false || ownerData.coreProcessed.factionChangesWithProvince;

                        // Residents already on the target faction are neither replaced nor logged.
                        if (factionOld != faction && canJoinControlProcess)
                        {
                            persistentEntity.ReplaceFaction(faction);

                            if (log)
                            {
                                TextUtility.GetOverworldEntityIdentificationText(residentEntity, out var idType, out var idName);
                                // Any faction other than "Invaders" uses the friendly takeover
                                // text.
                                string factionStatusName = faction == "Invaders" ? "log_war_takeover_hostile" : "log_war_takeover_friendly";
                                string mess = Txt.Get("ui_overworld", factionStatusName);
                                CIViewOverworldLog.AddMessage($"{idType} ({idName}): {mess}", true);
                            }
                        }

                        // Note: the entity is going to get the combat unit tag, included with any faction effects
                        if (factionByPlayer && factionOld == "Phantoms")
                        {
                            // factionOld holds the faction from before this request. So only
                            // residents that were already player-owned get the combat-units flag;
                            // residents flipped just now do not.
                            persistentEntity.hasCombatUnits = true;
                        }

                        // The steps below apply only when the request is both complete and by the
                        // player.
                        if (complete)
                        {
                            if (factionByPlayer)
                            {
                                if (!residentEntity.isPlayerKnown)
                                    residentEntity.isPlayerKnown = true;
                                if (!residentEntity.isPlayerRecognized)
                                    residentEntity.isPlayerRecognized = true;
                                // Stored resources and workshop charges are removed outright
                                // instead of being transferred.
                                if (persistentEntity.hasInventoryResources)
                                    persistentEntity.RemoveInventoryResources();
                                if (persistentEntity.hasInventoryWorkshopCharges)
                                    persistentEntity.RemoveInventoryWorkshopCharges();

                                if (residentEntity.hasRecaptureProgress)
                                    residentEntity.RemoveRecaptureProgress();

                                // Held parts and subsystems are gathered first and then destroyed
                                // through EquipmentUtility.
                                var partsHere = persistentEntity.GetPartsInInventory();
                                var subsystemsHere = persistentEntity.GetSubsystemsInInventory();
                                EquipmentUtility.DestroyParts(partsHere);
                                EquipmentUtility.DestroySubsystems(subsystemsHere);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks destroyed every invader entity whose province of origin is the given province,
        /// except in the cases skipped below. Convoys are destroyed only when cleanConvoys is true.
        /// </summary>
        private void CleanupEnemyDestructibleEntities(string internalProvinceName, bool cleanConvoys)
        {
            int c = 0;
            var entityArray = destructibleEntities.GetEntities();
            // When the overworld setting destroyInRangeOnLiberation is off, entities in player
            // vision range are skipped; when it is on, vision range is ignored.
            bool forcedDestroy = DataShortcuts.overworld.destroyInRangeOnLiberation;

            sb.Clear();
            // Walks backwards over the array fetched before the loop.
            for (int i = entityArray.Length - 1; i >= 0; i--)
            {
                var entityCombat = entityArray[i];
                if (!forcedDestroy && entityCombat.isInPlayerVisionRange)
                    continue;

                var dataContainer = entityCombat.dataLinkOverworldEntityBlueprint.data;
                // Only entities whose blueprint has destroyOnDefeat are eligible.
                bool destroyOnDefeat = dataContainer.coreProcessed.destroyOnDefeat;
                if (!destroyOnDefeat)
                    continue;

                var persistentEntity = IDUtility.GetLinkedPersistentEntity(entityCombat);
                // Entities without a linked persistent entity or without a province of origin are
                // skipped.
                if (persistentEntity == null || !persistentEntity.hasProvinceOfOrigin)
                    continue;

                string provinceLinkedNameInternal = persistentEntity.provinceOfOrigin.s;
                bool factionRequirementMet = persistentEntity.faction.s == "Invaders";
                // Both checks must hold: the persistent faction is exactly "Invaders" and the
                // origin matches the province name by ordinal string comparison.
                bool provinceRequirementMet = string.Equals(provinceLinkedNameInternal, internalProvinceName);

                // Apply destroyed states to each enemy entity in the province
                if (provinceRequirementMet && factionRequirementMet)
                {
                    if (!entityCombat.isConvoySquad || cleanConvoys)
                    {
                        // Both the overworld entity and its persistent counterpart are flagged
                        // destroyed.
                        entityCombat.isDestroyed = true;
                        persistentEntity.isDestroyed = true;

                        c += 1;
                        
                        if (entityCombat.hasOverworldView)
                        {
                            // When the entity has a view, a warning is logged and the view's
                            // on-destroy link is invoked directly.
                            Debug.LogWarning($"Manually triggering on-destruction link of overworld parent entity {IDUtility.ToLog(entityCombat)} as proper link system never triggers for some bizarre reason");
                            ((Linking.IOnDestroyLink)entityCombat.overworldView.view)?.OnDestroyLink();
                        }

                        sb.Append("\n");
                        // Each destroyed entity's log identifier is appended on its own line to
                        // the shared builder, which is cleared at the start of every pass.
                        sb.Append(IDUtility.ToLog(entityCombat));
                    }
                }
            }
        }
    }
}
