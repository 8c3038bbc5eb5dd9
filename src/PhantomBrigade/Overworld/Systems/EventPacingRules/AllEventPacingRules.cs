/*
 * Runs a fixed, ordered set of pacing rules that scale event chances in place according to recent
 * event history. The rule list is built once, when the class is first used, so the override keys
 * are read from overworld settings as loaded at that moment.
 */
using System.Collections.Generic;
using System.Text;
using MonoMod.Utils;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems.EventPacingRules
{
    public static class AllEventPacingRules
    {
        private static readonly List<EventPacingRule> rules = new List<EventPacingRule>
        {
            new EventPacingRuleLastXEvents(10, 0f),
            new EventPacingRuleLastXTicks(120f, 0f),
            new EventPacingRuleLastXTicks(240f, 0.25f),
            new EventPacingRuleLastXTicks(480f, 0.5f),
            new EventPacingRuleOverride(DataLinker<DataContainerSettingsOverworld>.data.eventRuleChanceOverride, 1f),
        };

        private static readonly StringBuilder logBuilder = new StringBuilder();

        private static readonly Dictionary<string, float> chanceCache = new Dictionary<string, float>();

        public static void Apply(List<EventHistory.Record> history, Dictionary<string, float> chances, Dictionary<string, int> priorities)
        {
            // Cleared before copying so that keys from an earlier call don't linger in the
            // snapshot of pre-rule chances.
            chanceCache.Clear();
            chanceCache.AddRange(chances);
            foreach (var rule in rules)
            {
                // Multipliers compound: an event at 0.8 last seen 300 ticks ago, and not among the
                // last 10 events, is outside the 120- and 240-tick windows, so only the 480-tick
                // rule applies and it ends at 0.4.
                rule.Apply(history, chances, priorities);
            }
        }
    }
}
