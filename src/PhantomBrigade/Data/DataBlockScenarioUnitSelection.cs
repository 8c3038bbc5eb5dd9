/*
 * Names a unit by internal name for a step's unit selection.
 */
namespace PhantomBrigade.Data
{
    public class DataBlockScenarioUnitSelection
    {
        public string nameInternal;
    }
}
