/*
 * Step transition data. Each transition names the step key to move to. State-based transitions add
 * a priority, state requirements and a cleanup flag, and time-based ones add a time. The two turn
 * subchecks extend the int subcheck with a relative flag, and the modulus one also has a factor.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioTransition 
    {
        public string stepKey;
    }
    
    public class DataBlockScenarioTransitionStateBased : DataBlockScenarioTransition
    {
        public int priority;
        public SortedDictionary<string, bool> stateRequirements;
        public bool stateCleanupOnUse;
    }

    public class DataBlockScenarioTransitionTimeBased : DataBlockScenarioTransition
    {
        public float time;
    }

    public class DataBlockScenarioSubcheckTurn : DataBlockOverworldEventSubcheckInt
    {
        public bool relative;
    }
    
    public class DataBlockScenarioSubcheckTurnModulus : DataBlockOverworldEventSubcheckInt
    {
        public bool relative;
        public int factor;
    }
}
