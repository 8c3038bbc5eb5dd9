/*
 * Handlers for scenario state changes. Capturing a loot objective looks up the "obj_capture_loot"
 * reward list on the host's blueprint and picks one block at random. That block is prepared as
 * salvage for the host's persistent entity and its faction branch.
 */
using System.Linq;

using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class ScenarioStateFunctions
    {
        public static void OnLootObjectiveCapture(OverworldEntity host, DataContainerScenario scenario, string stateKey)
        {
            Debug.Log("Received reward from location objective in scenario " + scenario.key);
            OnReward(host, scenario, stateKey, "obj_capture_loot");
        }

        /// <summary>
        /// Every failure logs and returns without a reward. The failure cases are a null host or
        /// scenario, a blueprint with no processed rewards or no entry for the key, and a null or
        /// empty block list.
        /// </summary>
        private static void OnReward(OverworldEntity host, DataContainerScenario scenario, string stateKey, string rewardKey)
        {
            if (host == null || scenario == null)
            {
                Debug.LogWarning("Failed to process loot objective capture rewards: host (" + host.ToStringNullCheck() + ") or scenario (" + scenario.ToStringNullCheck() + ") missing");
                return;
            }
            
            var prefabHost = host.dataLinkOverworldEntityBlueprint.data;
            var prefabHostRewards = prefabHost.rewardsProcessed;
            if (prefabHostRewards == null || prefabHostRewards.blocks == null || string.IsNullOrEmpty(rewardKey) || !prefabHostRewards.blocks.ContainsKey(rewardKey))
            {
                Debug.LogWarning("Failed to process loot objective capture rewards: host (" + host.ToLog() + ") blueprint " + prefabHost.key + " has no rewards dictionary or no entry for key " + rewardKey);
                return;
            }
            
            var rewardBlocks = prefabHostRewards.blocks[rewardKey];
            if (rewardBlocks == null || rewardBlocks.Count == 0)
            {
                Debug.LogWarning("Failed to process loot objective capture rewards: host (" + host.ToLog() + ") blueprint " + prefabHost.key + " rewards dictionary at key " + rewardKey + " has null or empty list of blocks");
                return;
            }
            
            // One block per call, chosen at random, so repeated captures can yield different
            // rewards.
            var rewardBlock = rewardBlocks.GetRandomEntry();
            var persistentHost = host.GetLinkedPersistentEntity();
            var branchHost = persistentHost.GetFactionBranchOfEntity();
            EquipmentUtility.PrepareRewardsForSalvage(rewardBlock, persistentHost, true, branchHost);
        }
    }
}
