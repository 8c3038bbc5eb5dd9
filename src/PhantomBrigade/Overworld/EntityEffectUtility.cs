/*
 * Dispatches named overworld effects to handlers. Entry effects install or remove an interaction
 * base part when a target enters or leaves a provider, and over-time effects add a resource to the
 * player base inventory in proportion to simulation time. The icon dictionaries use the same keys
 * as the two handler tables, and each lookup method returns false for a key it does not know.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld
{
    public class EntityEffectUtility
    {
        /// <summary>
        /// Entry handlers take the target, the provider and whether the target entered (true) or
        /// left (false).
        /// </summary>
        public static Dictionary<string, Func<OverworldEntity, OverworldEntity, bool, bool>> effectsOnEntry = new Dictionary<string, Func<OverworldEntity, OverworldEntity, bool, bool>>()
        {
            {"UnitRepairCost", EntityEffectUtility.UnitRepairCost},
            {"UnitRepairSpeed", EntityEffectUtility.UnitRepairSpeed},
            {"WorkshopSpeed", EntityEffectUtility.WorkshopSpeed}
        };
        
        public static Dictionary<string, Func<OverworldEntity, OverworldEntity, bool>> effectsOverTime = new Dictionary<string, Func<OverworldEntity, OverworldEntity, bool>>()
        {
            {"RepairJuice", EntityEffectUtility.PassiveRepairJuice},
            {"Battery", EntityEffectUtility.PassiveBaseBattery}
        };
        
        public static Dictionary<string, string> effectsOnEntryIcons = new Dictionary<string, string>
        {
            {"UnitRepairCost", "s_icon_overlay_type_resupply2"},
            {"UnitRepairSpeed", "s_icon_overlay_type_resupply2"},
            {"WorkshopSpeed", "s_icon_overlay_type_resupply2"}
        };
        
        public static Dictionary<string, string> effectsOverTimeIcons = new Dictionary<string, string>
        {
            {"RepairJuice", "s_icon_overlay_type_resupply2"},
            {"Battery", "s_icon_overlay_type_resupply2"}
        };
        
        public static bool TryEffectOnEntry(OverworldEntity effectTarget, OverworldEntity effectProvider, string callKey, bool entered)
        {
            if (string.IsNullOrEmpty(callKey) || effectsOnEntry.ContainsKey(callKey) == false)
                return false;
            // Returns the handler's result. Every handler registered here returns true, even when
            // its base part is not found.
            return effectsOnEntry[callKey](effectTarget, effectProvider, entered);
        }
        
        public static bool TryEffectOverTime(OverworldEntity effectTarget, OverworldEntity effectProvider, string callKey)
        {
            if (string.IsNullOrEmpty(callKey) || effectsOverTime.ContainsKey(callKey) == false)
                return false;
            return effectsOverTime[callKey](effectTarget, effectProvider);
        }

		static bool UnitRepairCost(OverworldEntity effectTarget, OverworldEntity effectProvider, bool entered)
        {
            ConfigureBasePart("interaction_unit_repair_cost", entered);
            return true;
        }
		
        static bool UnitRepairSpeed(OverworldEntity effectTarget, OverworldEntity effectProvider, bool entered)
        {
            ConfigureBasePart("interaction_unit_repair_speed", entered);
            return true;
        }
		
        static bool WorkshopSpeed(OverworldEntity effectTarget, OverworldEntity effectProvider, bool entered)
        {
            ConfigureBasePart("interaction_workshop_speed", entered);
            return true;
        }
		
        static bool PassiveRepairJuice(OverworldEntity effectTarget, OverworldEntity effectProvider)
        {
            ConfigurePassiveRecovery("repair_juice", DataShortcuts.overworld.effectRepairJuiceRecoveryRate);
            return true;
        }
		
        static bool PassiveBaseBattery(OverworldEntity effectTarget, OverworldEntity effectProvider)
        {
            ConfigurePassiveRecovery("battery", DataShortcuts.overworld.effectBatteryRecoveryRate);
            return true;
        }
		
        /// <summary>
        /// Entering installs the part with checks and a stat refresh; leaving removes one copy
        /// through TryRemovePart, which also refunds half the cost unless skipCosts is set.
        /// </summary>
        static void ConfigureBasePart(string interactionBasePartKey, bool installPart)
        {
            DataContainerBasePart interactionBasePart = DataMultiLinkerBasePart.GetEntry(interactionBasePartKey, false);
            if (interactionBasePart == null)
                return;
            if (installPart == true)
                BasePartUtility.TryInstallPart(interactionBasePart, true, true);
            else
                BasePartUtility.TryRemovePart(interactionBasePart.key);
        }
		
        static void ConfigurePassiveRecovery(string key, float effectValue)
        {
            PersistentEntity persistent = IDUtility.playerBasePersistent;
            if (persistent == null)
                return;
            float deltaTime = Contexts.sharedInstance.overworld.simulationDeltaTime.f;
            // The rate is scaled by the simulation step. For example, a rate of 2 with a delta of
            // 0.5 adds 1 to the resource.
            float value = effectValue * deltaTime;
            EquipmentUtility.ModifyResourceInInventory(persistent, key, value, false);
        }
    }
}
