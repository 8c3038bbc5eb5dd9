/*
 * Upgrades loaded saves one format at a time. Each step reads the container for its format from
 * SaveSerializationHelper, builds or edits the container for the next format, stores it back there
 * and returns whether it succeeded. Step 0 splits the flat format 0 campaign record into core,
 * stats and world sections, and step 1 moves the format 1 sections into the current save
 * container. Step 2 edits that container in place, dropping overworld actions with missing or
 * blocklisted blueprints, battlefield sites and the inventories of entities other than the base.
 * Because each step reads what the one before it stored, they chain only in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    public static class SaveUpgradeHelper
    {
        /// <summary>
        /// Keyed by the format a save is upgraded from, so key 2 yields format 3. A false return
        /// means the expected container was missing and nothing was written.
        /// </summary>
        public static Dictionary<int, Func<string, bool>> implementations = new Dictionary<int, Func<string, bool>>()
        {
            { 0, UpgradeDataFromFormat0 },
            { 1, UpgradeDataFromFormat1 },
            { 2, UpgradeDataFromFormat2 },
        };

        static bool UpgradeDataFromFormat0(string savePath)
        {
            // Campaign is fetched before the null checks so the two failures can be logged
            // separately; a null root yields a null campaign instead of throwing.
            DataContainerSave_V0 dataOld = SaveSerializationHelper.data_V0;
            DataContainerSavedCampaign_V0 campaignOld = dataOld != null ? dataOld.campaign : null;

            if (dataOld == null)
            {
                Debug.LogError($"Failed to upgrade save {savePath} from format 0 due to missing deserialized container in version 0");
                return false;
            }

            if (campaignOld == null)
            {
                Debug.LogError($"Failed to upgrade save {savePath} from format 0 due to missing deserialized campaign sub-container in version 0");
                return false;
            }

            // Create v1 container from loaded v0
            DataContainerSave_V1 dataV1 = new DataContainerSave_V1();
            // Stored before its sections are filled; they are attached to this same instance, so
            // the format 1 step finds them when it reads data_V1.
            SaveSerializationHelper.data_V1 = dataV1;

            // Core
            DataContainerSavedCore containerCore = new DataContainerSavedCore();
            dataV1.core = containerCore;
            containerCore.state = campaignOld.state;
            containerCore.combatLevelReached = campaignOld.combatLevelReached;
            containerCore.squadSlots = new List<SquadSlot>(campaignOld.squad.Count);
            // The set is shared by reference, not copied, so both containers point at the same
            // tutorials.
            containerCore.tutorialsActivated = campaignOld.tutorialsActivated;

            // Stats
            DataContainerSavedStats containerStats = new DataContainerSavedStats();
            dataV1.stats = containerStats;
            containerStats.pilots = campaignOld.pilots;
            containerStats.units = campaignOld.units;
            containerStats.unitsLevelAverage = campaignOld.unitsLevelAverage;
            containerStats.province = campaignOld.province;
            containerStats.provincesControlled = campaignOld.provincesControlled;

            // World
            DataContainerSavedWorld containerWorld = new DataContainerSavedWorld();
            dataV1.world = containerWorld;
            containerWorld.generated = campaignOld.worldGenerated;
            containerWorld.seed = campaignOld.seed;
            containerWorld.time = campaignOld.time;
            containerWorld.timeScale = campaignOld.timeScale;
            containerWorld.time = campaignOld.time;
            containerWorld.eventCooldownShort = campaignOld.eventEvaluationCooldownShort;
            containerWorld.eventCooldownMedium = campaignOld.eventEvaluationCooldownMedium;
            containerWorld.eventCooldownLong = campaignOld.eventEvaluationCooldownLong;

            // Collections
            dataV1.provinces = dataOld.provinces;
            dataV1.overworldEntities = dataOld.overworldEntities;

            // Combat and the keyed collections move over as the same objects, because format 1
            // uses the same types, including the format 0 combat type.
            dataV1.combat = dataOld.combat;
            dataV1.units = dataOld.units;
            dataV1.pilots = dataOld.pilots;
            dataV1.overworldActions = dataOld.overworldActions;
            dataV1.combatActions = dataOld.combatActions;

            Debug.Log($"Finished upgrading save {savePath} from format 0 to format 1");
            return true;
        }

        /// <summary>
        /// Core, stats, world, provinces, entities, units, pilots and overworld actions move over
        /// as the same objects; metadata, combat and combat actions stay unset.
        /// </summary>
        private static bool UpgradeDataFromFormat1(string savePath)
        {
            DataContainerSave_V1 dataOld = SaveSerializationHelper.data_V1;

            if (dataOld == null)
            {
                Debug.LogError($"Failed to upgrade save {savePath} from format 1 due to missing deserialized container in version 1");
                return false;
            }

            // Create data container from loaded v1
            DataContainerSave data = new DataContainerSave();
            SaveSerializationHelper.data = data;

            // Copy everything
            data.core = dataOld.core;
            data.stats = dataOld.stats;
            data.world = dataOld.world;
            data.provinces = dataOld.provinces;
            data.overworldEntities = dataOld.overworldEntities;
            data.units = dataOld.units;
            data.pilots = dataOld.pilots;
            data.overworldActions = dataOld.overworldActions;

            // Note: the most notable change of version 2 are the collection keys
            // - version 1 combat action keys have changed from sequential int to persistent string
            // - version 1 overworld activity keys have changed from hash string to persistent string; non-upgradeable
            // - version 1 overworld activity collection has new priority field; non-upgradeable

            Debug.Log($"Finished upgrading save {savePath} from format 1 to format 2");
            return true;
        }

        /// <summary>
        /// Edits the current container in place without creating a new one, so the result stays
        /// where the previous step stored it.
        /// </summary>
        static bool UpgradeDataFromFormat2(string savePath)
        {
            DataContainerSave data = SaveSerializationHelper.data;

            if (data == null)
            {
                Debug.LogError($"Failed to upgrade save {savePath} from format 2 due to missing deserialized container in version 2");
                return false;
            }

            // Try to fetch player base
            DataContainerSavedOverworldEntity playerBase = TryGetSavedPlayerBase(data);
            // Looked up once before cleanup, because removing actions may require clearing its
            // deployed flag below.
            bool playerBaseFound = playerBase != null;

            // Cleanup broken actions
            int actionsRemoved = 0;
            if (data.overworldActions != null)
            {
                // The set is static and shared between calls, so it is emptied before each save's
                // pass.
                overworldActionsToDelete.Clear();
                foreach (var kvp in data.overworldActions)
                {
                    string keyPersistent = kvp.Key;
                    DataContainerSavedOverworldAction action = kvp.Value;

                    // An action whose key resolves to no event entry is dropped, but such drops
                    // are not added to actionsRemoved, which counts only blocklisted actions.
                    var actionData = DataMultiLinker<DataContainerOverworldEvent>.GetEntry(action.key, true);
                    if (actionData == null)
                    {
                        Debug.LogWarning($"Discarding overworld action {keyPersistent} - failed to find blueprint {action.key}");
                        overworldActionsToDelete.Add(keyPersistent);
                        continue;
                    }

                    if (overworldActionKeysBlocklist.Contains(action.key))
                    {
                        Debug.LogWarning($"Discarding overworld action {keyPersistent} - it's present in list of obsolete actions");

                        overworldActionsToDelete.Add(keyPersistent);
                        actionsRemoved += 1;
                        continue;
                    }
                }
                
                // Removal happens after the loop, because changing a SortedDictionary while
                // enumerating it throws.
                foreach (var key in overworldActionsToDelete)
                {
                    data.overworldActions.Remove(key);
                }

                // A removal for either reason frees a deployed player base; for example, one
                // blocklisted trade action while the base is deployed sets deployed to false.
                if (overworldActionsToDelete.Count > 0)
                {
                    if (playerBaseFound && playerBase.deployed)
                    {
                        Debug.LogWarning($"Freeing player base from deployed state to avoid locking due to {overworldActionsToDelete.Count} deleted actions: {UtilityString.ToStringFormatted(overworldActionsToDelete)}");
                        playerBase.deployed = false;
                    }
                }
            }

            // Cleanup entity inventories
            int partFullBlocksRemoved = 0;
            int subsystemFullBlocksRemoved = 0;
            if (data.overworldEntities != null)
            {
                List<string> entitiesToDelete = new List<string>();
                foreach (var kvp in data.overworldEntities)
                {
                    var entity = kvp.Value;
                    if (entity == null) continue;

                    // Battlefield sites are only collected here and removed after the loop; their
                    // inventories are still cleared below in the same pass.
                    if (entity.blueprint == "site_battlefield")
                    {
                        entitiesToDelete.Add(kvp.Key);
                    }

                    // The player base keeps its inventory. For any other entity with an inventory,
                    // non-empty part or subsystem collections are set to null, while an empty
                    // collection is left as it is and not counted.
                    bool massBoxBreakCheckRequired = entity.inventory != null && entity.blueprint != "squad_mobilebase";
                    bool partBoxBreakRequired = massBoxBreakCheckRequired && entity.inventory.parts != null && entity.inventory.parts.Count > 0;
                    bool subsystemBoxBreakRequired = massBoxBreakCheckRequired && entity.inventory.subsystems != null && entity.inventory.subsystems.Count > 0;

                    if (partBoxBreakRequired || subsystemBoxBreakRequired)
                    {
                        Debug.Log($"Upgrading to save format 3 | Entity {kvp.Key} has some unwanted equipment | Full parts/subsystems: {partBoxBreakRequired}/{subsystemBoxBreakRequired}");
                    }

                    if (massBoxBreakCheckRequired)
                    {
                        if (partBoxBreakRequired)
                        {
                            entity.inventory.parts = null;
                            partFullBlocksRemoved += 1;
                        }

                        if (subsystemBoxBreakRequired)
                        {
                            entity.inventory.subsystems = null;
                            subsystemFullBlocksRemoved += 1;
                        }
                    }
                }

                if (entitiesToDelete.Count > 0)
                {
                    foreach (var key in entitiesToDelete)
                    {
                        Debug.Log($"Upgrading to save format 3 | Deleting overworld entity {key}");
                        data.overworldEntities.Remove(key);
                    }
                }
            }

            Debug.Log($"Finished upgrading save {savePath} from format 2 to format 3 | Actions removed: {actionsRemoved} | Virtual part/subsystem blocks removed on deserialization | Full part/subsystem blocks removed: {partFullBlocksRemoved}/{subsystemFullBlocksRemoved}");
            return true;
        }

        /// <summary>
        /// Key under which the player base is stored in overworldEntities; the inventory check
        /// compares entity blueprints against the same literal.
        /// </summary>
        static string overworldEntityNamePlayerBase = "squad_mobilebase";
        static HashSet<string> overworldActionsToDelete = new HashSet<string>();
        /// <summary>
        /// Overworld event keys whose saved actions are discarded by the format 2 step.
        /// </summary>
        static HashSet<string> overworldActionKeysBlocklist = new HashSet<string>()
        {
            "trade", "salvage"
        };

        static DataContainerSavedOverworldEntity TryGetSavedPlayerBase(DataContainerSave data)
        {
            // Returns null for a null container, a missing entity collection or an absent base
            // key, so callers only need a null check.
            if (data == null || data.overworldEntities == null || !data.overworldEntities.ContainsKey(overworldEntityNamePlayerBase)) return null;
            return data.overworldEntities[overworldEntityNamePlayerBase];
        }
    }
}
