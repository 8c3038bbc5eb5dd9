namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSlotRegistration
    {
    }
}
