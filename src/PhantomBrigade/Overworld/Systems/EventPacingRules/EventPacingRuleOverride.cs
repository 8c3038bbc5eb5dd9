/*
 * Scales the chance of each event named in a fixed key list by a fixed multiplier.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems.EventPacingRules
{
    public class EventPacingRuleOverride : EventPacingRule
    {
        /// <summary>
        /// Held by reference, so later edits to the list passed in take effect on the next call.
        /// </summary>
        private readonly List<string> eventKeys;
        private readonly float chanceMultiplier;
        private readonly HashSet<string> alreadyApplied = new HashSet<string>();

        public EventPacingRuleOverride(List<string> eventKeys, float chanceMultiplier)
        {
            this.eventKeys = eventKeys;
            this.chanceMultiplier = chanceMultiplier;
        }

        public override void Apply(List<EventHistory.Record> history, Dictionary<string, float> chances, Dictionary<string, int> priorities)
        {
            // Reset each call so that duplicate detection covers only the current pass over
            // eventKeys.
            alreadyApplied.Clear();
            foreach (var key in eventKeys)
            {
                if (alreadyApplied.Contains(key) || !chances.ContainsKey(key)) return;
                alreadyApplied.Add(key);
                // The multiplication compounds with whatever earlier rules already applied to this
                // key.
                chances[key] *= chanceMultiplier;
            }
        }
    }
}
