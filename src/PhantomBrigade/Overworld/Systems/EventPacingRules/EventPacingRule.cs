/*
 * Base for rules that scale event chances in place, given the recent event history.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems.EventPacingRules
{
    public abstract class EventPacingRule
    {
        public abstract void Apply(List<EventHistory.Record> history, Dictionary<string, float> chances, Dictionary<string, int> priorities);
    }
}
