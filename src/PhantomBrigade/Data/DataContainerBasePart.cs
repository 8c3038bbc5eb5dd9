namespace PhantomBrigade.Data
{
    public class DataContainerBasePart : DataContainer
    {
    }
}
