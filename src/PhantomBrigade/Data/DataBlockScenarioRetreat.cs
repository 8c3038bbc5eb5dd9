/*
 * Retreat settings naming the state key that manages retreat. GetReport states whether the outcome
 * is forced to victory or defeat, or left to that state's value.
 */
using PhantomBrigade.Data;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioRetreat
    {
        public string GetReport()
        {
            return $"Retreat is managed by state {stateKey}. Retreat outcome: " + (stateValueModified ? (stateValue ? "victory" : "defeat") : "unmodified, managed by state value");
        }

        public string stateKey = "retreat_default";
        public bool stateValueModified;
        public bool stateValue;
    }
}
