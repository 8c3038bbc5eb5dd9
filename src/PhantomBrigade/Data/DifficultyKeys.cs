/*
 * String keys for difficulty settings. Combat values cover incoming and outgoing damage, heat
 * rate, salvage rules and chances, and system spawn chance. Overworld rates cover escalation
 * increase and decrease, war score drain, battery and repair.
 */
using UnityEngine;
using PhantomBrigade.Data;
using Debug = UnityEngine.Debug;

namespace PhantomBrigade.Data
{
    public static class DifficultyKeys
    {
        public const string CombatDamageIncoming = "combat_damage_incoming";
        public const string CombatDamageOutgoing = "combat_damage_outgoing";

        public const string CombatRateHeat = "combat_rate_heat";

        /// <summary>
        /// Salvage keys put two allow switches, budgets for defeat and victory, and a drop chance
        /// under one combat_salvage_ prefix.
        /// </summary>
        public const string CombatSalvageAllowsDestroyed = "combat_salvage_allows_destroyed";
        public const string CombatSalvageAllowsFrames = "combat_salvage_allows_frames";
        public const string CombatSalvageBudgetDefeat = "combat_salvage_budget_defeat";
        public const string CombatSalvageBudgetVictory = "combat_salvage_budget_victory";
        public const string CombatSalvageDropChance = "combat_salvage_drop_chance";

        public const string CombatSystemSpawnChance = "combat_system_spawn_chance";

        public const string OverworldRateEscalationDecrease = "overworld_rate_escalation_decrease";
        public const string OverworldRateEscalationIncrease = "overworld_rate_escalation_increase";
        public const string OverworldRateWarScoreDrain = "overworld_rate_war_score_drain";

        public const string OverworldRateResBattery = "overworld_rate_res_battery";
        public const string OverworldRateResRepair = "overworld_rate_res_repair";
    }
}
