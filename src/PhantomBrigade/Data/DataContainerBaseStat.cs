namespace PhantomBrigade.Data
{
    public class DataContainerBaseStat : DataContainer
    {
    }
}
