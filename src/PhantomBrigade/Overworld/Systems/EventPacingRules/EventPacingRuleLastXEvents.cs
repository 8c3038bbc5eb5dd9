/*
 * Scales the chance of each event found among the first count history records by a fixed
 * multiplier.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems.EventPacingRules
{
    public class EventPacingRuleLastXEvents : EventPacingRule
    {
        private readonly int count;
        private readonly float chanceMultiplier;
        /// <summary>
        /// Tracks keys already scaled in this call, so an event repeated within the window is
        /// multiplied once rather than once per occurrence.
        /// </summary>
        private readonly HashSet<string> alreadyApplied = new HashSet<string>();

        public EventPacingRuleLastXEvents(int count, float chanceMultiplier)
        {
            this.count = count;
            this.chanceMultiplier = chanceMultiplier;
        }

        public override void Apply(List<EventHistory.Record> history, Dictionary<string, float> chances, Dictionary<string, int> priorities)
        {
            alreadyApplied.Clear();
            // Reads at most count records and fewer if history is shorter. With count 10 and a
            // multiplier of 0, any event in those records drops to 0.
            for (var i = 0; i < count && i < history.Count; i++)
            {
                // Keys missing from chances are skipped and never added.
                if (!alreadyApplied.Contains(history[i].key) && chances.ContainsKey(history[i].key))
                {
                    alreadyApplied.Add(history[i].key);
                    chances[history[i].key] *= chanceMultiplier;
                }
            }
        }
    }
}
