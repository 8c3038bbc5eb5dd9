/*
 * A reinforcement entry made of nothing but a list of scenario unit groups, empty by default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerCombatReinforcement : DataContainer
    {
        public List<DataBlockScenarioUnitGroup> unitGroups = new List<DataBlockScenarioUnitGroup>();
    }
}
