namespace PhantomBrigade.Data
{
    public class DataContainerUnitStat : DataContainer
    {
    }
}
