namespace PhantomBrigade.Data
{
    public class DataBlockScenarioUnits
    {
    }
}
