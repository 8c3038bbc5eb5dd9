/*
 * Criteria for a planned action: an action key, plus faction, owner, target unit and target
 * position constraints.
 */
using UnityEngine;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSubcheckActionPlanned 
    {
        public string key;
        public DataBlockScenarioSubcheckConstraintFaction faction;
        public DataBlockScenarioSubcheckConstraintUnit owner;
        public DataBlockScenarioSubcheckConstraintUnit targetUnit;
        public DataBlockScenarioSubcheckConstraintPosition targetPosition;
    }
}
