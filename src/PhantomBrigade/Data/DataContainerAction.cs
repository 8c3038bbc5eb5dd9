namespace PhantomBrigade.Data
{
    public class DataContainerAction : DataContainer
    {
    }
}
