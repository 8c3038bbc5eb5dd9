namespace PhantomBrigade.Data
{
    public class DataContainerScenarioGroup : DataContainer
    {
    }
}
