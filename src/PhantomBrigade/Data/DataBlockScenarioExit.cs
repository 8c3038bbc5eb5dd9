/*
 * Data for how a scenario ends. Victory and defeat each carry flags for loot, debriefing and
 * ejections. The behaviour also holds lists of overworld functions, each paired with a combat
 * outcome mask, and a list of call strings.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioExit
    {
        public bool lootUsed;
        public bool debriefingUsed;
        public bool ejectionsUsed;
    }

    public class DataBlockScenarioExitFunctions
    {
        public CombatOutcomeMask mask;
        public List<IOverworldFunction> functions;
    }

    public class DataBlockScenarioExitBehaviour
    {
        public DataBlockScenarioExit victory;
        public DataBlockScenarioExit defeat;
        public List<DataBlockScenarioExitFunctions> functions;
        public List<string> calls;
    }
}
