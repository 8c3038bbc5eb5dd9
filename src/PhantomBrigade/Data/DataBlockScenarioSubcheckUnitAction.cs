/*
 * Criteria for an action on a unit. It holds an action key, an action count, target unit and
 * target position constraints, and sets of UI modes and state values for target visibility.
 */
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSubcheckUnitAction
    {
        public string key;
        public DataBlockInt         actionCount;
        public DataBlockScenarioSubcheckConstraintUnit targetUnit;
        public DataBlockScenarioSubcheckConstraintPosition targetPosition;
        public HashSet<CombatUIModes> targetVisibleModes;
        public SortedDictionary<string, bool> targetVisibleStateValues;
    }
}
