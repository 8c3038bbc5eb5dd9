namespace PhantomBrigade.Data
{
    public class DataContainerPartSocket : DataContainer
    {
    }
}
