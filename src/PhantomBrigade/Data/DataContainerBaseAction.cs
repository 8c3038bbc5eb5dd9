namespace PhantomBrigade.Data
{
    public class DataContainerBaseAction : DataContainer
    {
    }
}
