namespace PhantomBrigade.Data
{
    public class DataContainerUnitPerformanceClass : DataContainer
    {
    }
}
