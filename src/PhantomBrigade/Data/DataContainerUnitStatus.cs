namespace PhantomBrigade.Data
{
    public class DataContainerUnitStatus : DataContainer
    {
    }
}
