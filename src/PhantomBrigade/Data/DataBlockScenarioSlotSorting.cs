namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSlotSorting
    {
    }
}
