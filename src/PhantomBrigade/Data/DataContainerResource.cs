namespace PhantomBrigade.Data
{
    public class DataContainerResource : DataContainer
    {
    }
}
