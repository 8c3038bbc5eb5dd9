/*
 * String keys for recorded time stamps; war, resupply and combat each have a start and an end key,
 * while the campaign and event keys name two variants.
 */
namespace PhantomBrigade.Game
{
    public static class TimeStampKeys
    {
        public const string CampaignCreation = "campaign_creation";
        public const string CampaignLoad = "campaign_load";

        public const string WarStart = "war_start";
        public const string WarEnd = "war_end";

        public const string ResupplyStart = "resupply_start";
        public const string ResupplyEnd = "resupply_end";

        public const string EventTargeted = "event_targeted";
        public const string EventStandalone = "event_standalone";

        public const string CombatStart = "combat_start";
        public const string CombatEnd = "combat_end";

        /// <summary>
        /// Stands alone, with no matching end key among these constants.
        /// </summary>
        public const string AbilityRainSensorStart = "ability_rain_sensor_start";
    }
}
