/*
 * Callbacks for base part abilities, each returning true unconditionally and acting on the player
 * base's persistent entity. Most grant one unit of a resource item and one charge of a matching
 * consumable through EquipmentUtility. OnAbilityCallHomeGuard instead offsets a float memory
 * value.
 */
namespace PhantomBrigade.Overworld
{
    public static class BasePartFunctions
    {
        /// <summary>
        /// This returns true and does nothing else.
        /// </summary>
        public static bool Example()
        {
            return true;
        }

        public static bool OnAbilityBlockCombat()
        {
            // Add item to player base
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            // The resource amount is a float (1f) and the charge count is an int (1). The meaning
            // of the trailing bool flags is not visible here.
            EquipmentUtility.ModifyResourceInInventory(playerBase, "item_block_combat", 1f, true);
            EquipmentUtility.ModifyChargesInInventory(playerBase, "utl_cons_block_combat", 1, false);
            return true;
        }

        public static bool OnAbilityBlockEscalation()
        {
            // Add item to player base
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            EquipmentUtility.ModifyResourceInInventory(playerBase, "item_block_escalation", 1f, true);
            EquipmentUtility.ModifyChargesInInventory(playerBase, "utl_cons_block_escalation", 1, false);
            return true;
        }

        public static bool OnAbilityBlockReinforcements()
        {
            // Add item to player base
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            EquipmentUtility.ModifyResourceInInventory(playerBase, "item_block_reinforcements", 1f, true);
            EquipmentUtility.ModifyChargesInInventory(playerBase, "utl_cons_block_reinforcements", 1, false);
            return true;
        }

        public static bool OnAbilityCallHomeGuard()
        {
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            // This raises the stored world_reputation_guard value on the player base by 1.
            OverworldUtility.OffsetMemoryFloat(playerBase, "world_reputation_guard", 1f);
            return true;
        }

        public static bool OnAbilityDroneDecoy()
        {
            // Add item to player base
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            EquipmentUtility.ModifyResourceInInventory(playerBase, "item_drone_decoy", 1f, true);
            EquipmentUtility.ModifyChargesInInventory(playerBase, "utl_cons_drone_decoy", 1, false);
            return true;
        }

        public static bool OnAbilityRainSensor()
        {
            // Add item to player base
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            EquipmentUtility.ModifyResourceInInventory(playerBase, "item_rain_sensor", 1f, true);
            EquipmentUtility.ModifyChargesInInventory(playerBase, "utl_cons_rain_sensor", 1, false);
            return true;
        }

    }
}
