/*
 * Scales the chance of each event recorded within the last simulationTicks of overworld simulation
 * time by a fixed multiplier.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems.EventPacingRules
{
    public class EventPacingRuleLastXTicks : EventPacingRule
    {
        private readonly float simulationTicks;
        private readonly float chanceMultiplier;
        /// <summary>
        /// Ensures each key is multiplied at most once per call, however often it appears in the
        /// window.
        /// </summary>
        private readonly HashSet<string> alreadyApplied = new HashSet<string>();

        public EventPacingRuleLastXTicks(float simulationTicks, float chanceMultiplier)
        {
            this.simulationTicks = simulationTicks;
            this.chanceMultiplier = chanceMultiplier;
        }

        public override void Apply(List<EventHistory.Record> history, Dictionary<string, float> chances, Dictionary<string, int> priorities)
        {
            alreadyApplied.Clear();
            // Lower bound of the window. At time 1000 with a window of 240, min is 760, and only
            // records after 760 count.
            var min = Contexts.sharedInstance.overworld.simulationTime.f - simulationTicks;
            // Scanning stops at the first record at or before min, so only the leading run of
            // newer records is examined. Records after an older one are never reached.
            for (var i = 0; i < history.Count && history[i].simulationTime > min; i++)
            {
                if (!alreadyApplied.Contains(history[i].key) && chances.ContainsKey(history[i].key))
                {
                    alreadyApplied.Add(history[i].key);
                    chances[history[i].key] *= chanceMultiplier;
                }
            }
        }
    }
}
