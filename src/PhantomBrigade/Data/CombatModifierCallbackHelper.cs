/*
 * Implements three overworld combat modifiers keyed as block_escalation, block_reinforcements and
 * call_home_guard. The public callbacks dictionary maps each key to a bundle of four delegates.
 * Three of them take a target overworld entity: an unlock test, a count of available uses, and a
 * description builder. The fourth is a cost action that spends one unit from the player base. The
 * description builders share one static StringBuilder, and DataHelperCombatModifiers looks bundles
 * up by key and invokes them.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using System.Text;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class CombatModifierCallbackHelper
    {
        /// <summary>
        /// True only when three things hold. The escalation of the target's linked persistent
        /// entity is above zero. The player has either the installed part or at least one rounded
        /// item in base inventory. The target's processed blueprint tags exist and lack
        /// feature_no_reinforcements. For example, escalation 2 with no part and stock 0 gives
        /// false, while stock 1 gives true if the tag is absent.
        /// </summary>
        private static bool IsBlockEscalationUnlocked(OverworldEntity targetOverworld)
        {
            bool hasHaywire = BasePartUtility.IsPartInstalled("ability_block_escalation");
            int escalation = OverworldUtility.GetEntityEscalationLevel(IDUtility.GetLinkedPersistentEntity(targetOverworld));
            int stock = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_block_escalation");
            bool isAvailable = targetOverworld != null
                            && targetOverworld.hasDataLinkOverworldEntityBlueprint
                            && targetOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed != null
                            && !targetOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains("feature_no_reinforcements");
            return (escalation > 0 && (hasHaywire || stock > 0)) && isAvailable;
        }

        /// <summary>
        /// Same shape as the escalation test, except the threat condition is the number of
        /// reinforcement providers found for the target, which must be at least one. The list is
        /// requested with a different third argument than in GetBlockReinforcementsDescription.
        /// </summary>
        private static bool IsBlockReinforcementsUnlocked(OverworldEntity targetOverworld)
        {
            bool hasScrambler = BasePartUtility.IsPartInstalled("ability_block_reinforcements");
            int currentThreat = OverworldUtility.GetReinforcementProviderList(targetOverworld, false, false).Count;
            int stock = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_block_reinforcements");
            bool isAvailable = targetOverworld != null
                            && targetOverworld.hasDataLinkOverworldEntityBlueprint
                            && targetOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed != null
                            && !targetOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains("feature_no_reinforcements");
            return (currentThreat > 0 && (hasScrambler || stock > 0)) && isAvailable;
        }

        /// <summary>
        /// Needs only the installed part and the same blueprint tag check, with no stock or threat
        /// requirement; its number of uses comes from GetCallHomeGuardCount instead.
        /// </summary>
        private static bool IsCallHomeGuardUnlocked(OverworldEntity targetOverworld)
        {
            bool hasHomeGuardUplink = BasePartUtility.IsPartInstalled("ability_call_homeguard");
            bool isAvailable = targetOverworld != null
                            && targetOverworld.hasDataLinkOverworldEntityBlueprint
                            && targetOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed != null
                            && !targetOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains("feature_no_reinforcements");
            return (hasHomeGuardUplink) && isAvailable;
        }

        /// <summary>
        /// Ignores the target: the count is the player's rounded base stock of the item, the same
        /// stock ActivateBlockEscalation decrements.
        /// </summary>
        private static int GetBlockEscalationCount(OverworldEntity targetOverworld)
        {
            int stock = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_block_escalation");
            return stock;
        }

        /// <summary>
        /// Ignores the target: the count is the player's rounded base stock of the item, the same
        /// stock ActivateBlockReinforcements decrements.
        /// </summary>
        private static int GetBlockReinforcementsCount(OverworldEntity targetOverworld)
        {
            int stock = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_block_reinforcements");
            return stock;
        }

        /// <summary>
        /// The count is the rounded guard reputation clamped at zero, plus one when the current
        /// province is friendly. For example, reputation -2 in a friendly province gives 0 + 1 = 1,
        /// and reputation 3 elsewhere gives 3.
        /// </summary>
        private static int GetCallHomeGuardCount(OverworldEntity targetOverworld)
        {
            OverworldUtility.TryGetMemoryRounded(IDUtility.playerBasePersistent, "world_reputation_guard", out var playerTiltGuard);
            var provinceTiltBonus = OverworldUtility.IsCurrentProvinceFriendly();
            var count = Mathf.Max(0, playerTiltGuard);
            if (provinceTiltBonus)
                count++;
            return count;
        }

        /// <summary>
        /// Builds two lines: the current escalation, then the scaled threat at that escalation
        /// beside the threat recomputed with escalation 0, shown as before → after.
        /// </summary>
        private static string GetBlockEscalationDescription(OverworldEntity targetOverworld)
        {
            var l = IDUtility.GetLinkedPersistentEntity(targetOverworld);
            // Unit level falls back to 1 when the linked persistent entity has no level component.
            var level = l.hasCombatUnitLevel ? l.combatUnitLevel.i : 1;
            var escalation = OverworldUtility.GetEntityEscalationLevel(l);
            var facilityCount = OverworldUtility.GetThreatLevelScaled(targetOverworld, l, escalation, level);
            var facilityVoidCount = OverworldUtility.GetThreatLevelScaled(targetOverworld, l, 0, level);

            // sb is shared by all three description builders, so each clears it first and copies
            // its contents out with ToString before returning.
            sb.Clear();
            sb.Append($"[aa]{Txt.Get("ui_overworld", "event_current_escalation", false)}: [ff]{escalation}");
            sb.Append($"\n[aa]{Txt.Get("ui_overworld", "event_threat_jamming", false)}: [ff]{facilityCount} → {facilityVoidCount}");
            return sb.ToString();
        }

        private static string GetBlockReinforcementsDescription(OverworldEntity targetOverworld)
        {

            // Header shows the provider count, or a dash when there are none. Each provider then
            // adds a block, separated by a blank line, with its scaled threat followed by its
            // name.
            var providerList = OverworldUtility.GetReinforcementProviderList(targetOverworld, false, true);
            var currentThreat = providerList.Count;

            sb.Clear();
            sb.Append($"[aa]{Txt.Get("ui_overworld", "event_hostiles_approaching", false)}: [ff]{(currentThreat > 0 ? currentThreat.ToString() : "—")}");
            if (currentThreat > 0)
            {
                foreach (var provider in providerList)
                {
                    var name = OverworldUIIntelService.GetEntityName(provider, false, true);
                    var threat = OverworldUtility.GetThreatLevelScaled(provider);
                    sb.Append($"\n\n[aa]— {Txt.Get("ui_overworld", "roster_label_unit_threat", false)}: [ff]{threat}");
                    sb.Append($"\n[aa]{name}");
                }
            }
            return sb.ToString();
        }

        private static string GetCallHomeGuardDescription(OverworldEntity targetOverworld)
        {
            // Shows the raw rounded reputation, not the zero-clamped figure from
            // GetCallHomeGuardCount, so a negative reputation appears here as negative while the
            // count stays at least 0.
            OverworldUtility.TryGetMemoryRounded(IDUtility.playerBasePersistent, "world_reputation_guard", out var playerTiltGuard);
            var provinceTiltBonus = OverworldUtility.IsCurrentProvinceFriendly();

            sb.Clear();
            sb.Append($"[aa]{Txt.Get("ui_overworld", "event_our_reputation", false)}: [ff]{playerTiltGuard}");
            if (provinceTiltBonus)
            {
                sb.Append($"\n[aa]{Txt.Get("ui_overworld", "event_friendly_province_bonus", false)}: [ff]+1");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Activations take no target and spend exactly one unit of the resource tied to their
        /// modifier.
        /// </summary>
        private static void ActivateBlockEscalation()
        {
            EquipmentUtility.ModifyResourceInInventory(IDUtility.playerBasePersistent, "item_block_escalation", -1f, false);
            UnityEngine.Debug.Log("Combat modifier block_escalation activated | Subtracting resource item_block_escalation by 1");
        }
        private static void ActivateBlockReinforcements()
        {
            EquipmentUtility.ModifyResourceInInventory(IDUtility.playerBasePersistent, "item_block_reinforcements", -1f, false);
            UnityEngine.Debug.Log("Combat modifier block_reinforcements activated | Subtracting resource item_block_reinforcements by 1");
        }
        /// <summary>
        /// Spends reputation rather than an item: the guard reputation memory drops by 1, which
        /// lowers the next GetCallHomeGuardCount by one whenever the rounded value was at least 1.
        /// </summary>
        private static void ActivateCallHomeGuard()
        {
            OverworldUtility.OffsetMemoryFloat(IDUtility.playerBasePersistent, "world_reputation_guard", -1f);
            UnityEngine.Debug.Log("Combat modifier call_home_guard activated | Subtracting memory world_reputation_guard by 1");
        }

        #region Callbacks
        //In order to add a new custom modifier, create entries in DataHelperCombatModifiers & CombatModifierCallbackHelper

        private static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Registry keyed by modifier id. DataHelperCombatModifiers reads it and falls back to
        /// default results when a key is absent.
        /// </summary>
        public static Dictionary<string, CombatModifierCallbacks> callbacks = new Dictionary<string, CombatModifierCallbacks> {
            {
                "block_escalation", new CombatModifierCallbacks {
                    unlockFunction = IsBlockEscalationUnlocked,
                    countFunction = GetBlockEscalationCount,
                    descriptionFunction = GetBlockEscalationDescription,
                    costAction = ActivateBlockEscalation
                }
            },
            {
                "block_reinforcements", new CombatModifierCallbacks {
                    unlockFunction = IsBlockReinforcementsUnlocked,
                    countFunction = GetBlockReinforcementsCount,
                    descriptionFunction = GetBlockReinforcementsDescription,
                    costAction = ActivateBlockReinforcements
                }
            },
            {
                "call_home_guard", new CombatModifierCallbacks {
                    unlockFunction = IsCallHomeGuardUnlocked,
                    countFunction = GetCallHomeGuardCount,
                    descriptionFunction = GetCallHomeGuardDescription,
                    costAction = ActivateCallHomeGuard
                }
            },
        };

        /// <summary>
        /// Holder for one modifier's four delegates. Every registered entry fills all four, and
        /// DataHelperCombatModifiers invokes them without checking the delegates for null.
        /// </summary>
        public class CombatModifierCallbacks
        {
            public Func<OverworldEntity, bool> unlockFunction;
            public Func<OverworldEntity, int> countFunction;
            public Func<OverworldEntity, string> descriptionFunction;
            /// <summary>
            /// Takes no target, since spending draws only on the player base.
            /// </summary>
            public System.Action costAction;
        }

        #endregion
    }
}
