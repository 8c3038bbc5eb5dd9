/*
 * Two lists of combat functions attached per unit, one plain and one targeted; both start null.
 */
using System.Collections.Generic;
using PhantomBrigade.Functions;
using UnityEngine;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioFunctionsPerUnit 
    {
        public List<ICombatFunction>        functions;
        public List<ICombatFunctionTargeted>        functionsTargeted;
    }
}
