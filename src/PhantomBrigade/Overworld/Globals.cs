/*
 * Defines string constants grouped into static classes by the kind of key they name, with no
 * methods, state or required call order. The strings follow two styles: PascalCase values that
 * repeat their field name, and snake_case values that do not. A few member names recur across
 * classes with different values. As C# const fields, every value is copied into referencing code
 * when it compiles, so changing one means rebuilding any assembly that uses it.
 */
using Entitas;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.Overworld
{
    /// <summary>
    /// Each string equals its field name. Most entries form Is...Unlocked, Is...Available and On...
    /// sets, but Stop has no Unlocked key, and of the three movement modes only Fast and Stealth
    /// have one.
    /// </summary>
    public static class BaseAbilityFunctionKeys
    {
        public const string IsStopAvailable = "IsStopAvailable";
        public const string OnStop = "OnStop";
        public const string IsCloakUnlocked = "IsCloakUnlocked";
        public const string IsCloakAvailable = "IsCloakAvailable";
        public const string OnCloak = "OnCloak";
        public const string IsRetreatUnlocked = "IsRetreatUnlocked";
        public const string IsRetreatAvailable = "IsRetreatAvailable";
        public const string OnRetreat = "OnRetreat";
        public const string IsFastMovementUnlocked = "IsFastMovementUnlocked";
        public const string IsStealthMovementUnlocked = "IsStealthMovementUnlocked";
        public const string IsFastMovementAvailable = "IsFastMovementAvailable";
        public const string IsNormalMovementAvailable = "IsNormalMovementAvailable";
        public const string IsStealthMovementAvailable = "IsStealthMovementAvailable";
        public const string OnNormalMovement = "OnNormalMovement";
        public const string OnStealthMovement = "OnStealthMovement";
        public const string OnFastMovement = "OnFastMovement";
        public const string IsDroneDecoyUnlocked = "IsDroneDecoyUnlocked";
        public const string IsDroneDecoyAvailable = "IsDroneDecoyAvailable";
        public const string OnDroneDecoy = "OnDroneDecoy";
        public const string IsRainSensorUnlocked = "IsRainSensorUnlocked";
        public const string IsRainSensorAvailable = "IsRainSensorAvailable";
        public const string OnRainSensor = "OnRainSensor";
    }

    public static class BaseAbilityKeys
    {
        /// <summary>
        /// Snake_case value, unlike the PascalCase function keys above.
        /// </summary>
        public const string MovementModeNormal = "mmode_normal";
    }

    public static class BasePartFunctionKeys
    {
        public const string OnAbilityBlockCombat = "OnAbilityBlockCombat";
        public const string OnAbilityBlockEscalation = "OnAbilityBlockEscalation";
        public const string OnAbilityBlockReinforcements = "OnAbilityBlockReinforcements";
        public const string OnAbilityCallHomeGuard = "OnAbilityCallHomeGuard";
        public const string OnAbilityDroneDecoy = "OnAbilityDroneDecoy";
        public const string OnAbilityRainSensor = "OnAbilityRainSensor";
    }

    public static class BasePartKeys
    {
        /// <summary>
        /// BaseStatKeys and OnEntryEffectKeys also have UnitRepairSpeed and WorkshopSpeed members
        /// with different strings, so taking a same-named member from another class gives a
        /// different key.
        /// </summary>
        public const string unitRepairCost = "interaction_unit_repair_cost";
        public const string unitRepairSpeed = "interaction_unit_repair_speed";
        public const string WorkshopSpeed = "interaction_workshop_speed";
    }

    public static class BaseStatKeys
    {
        /// <summary>
        /// Here the repair and workshop speed strings lack the interaction_ prefix that
        /// BasePartKeys puts on its values.
        /// </summary>
        public const string EnergyLimit = "energy_limit";
        public const string EnergyRechargeDelay = "energy_recharge_delay";
        public const string SensorRainEffect = "sensor_rain_effect";
        public const string SensorScanTimeEnemy = "sensor_scan_time_enemy";
        public const string SensorScanTimeOwn = "sensor_scan_time_own";
        public const string UnitRepairJobs = "unit_repair_jobs";
        public const string UnitRepairSpeed = "unit_repair_speed";
        public const string UnitRepairResourceDrain = "unit_repair_resource_drain";
        public const string UnitRepairResourceLimit = "unit_repair_resource_limit";
        public const string UnitSlots = "unit_slots";
        public const string PilotSlots = "pilot_slots";
        public const string WorkshopJobs = "workshop_jobs";
        public const string WorkshopSpeed = "workshop_speed";
    }

    public static class OnEntryEffectKeys
    {
        /// <summary>
        /// PascalCase values equal to their field names, distinct from the snake_case keys of the
        /// same names in the classes above.
        /// </summary>
        public const string UnitRepairCost = "UnitRepairCost";
        public const string UnitRepairSpeed = "UnitRepairSpeed";
        public const string WorkshopSpeed = "WorkshopSpeed";
    }

    public static class OverTimeEffectKeys
    {
        /// <summary>
        /// Both values repeat their field names exactly.
        /// </summary>
        public const string RepairJuice = "RepairJuice";
        public const string Battery = "Battery";
    }

    public static class OverworldProductionEventKeys
    {
        public const string CreatePilot = "create_pilot";
    }
}
