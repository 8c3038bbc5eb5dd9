/*
 * Scenario outcome data: a combat outcome type plus instant and early flags, with early defaulting
 * to true.
 */
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioOutcome
    {
        public CombatOutcome type;
        public bool instant;
        public bool early = true;
    }
}
