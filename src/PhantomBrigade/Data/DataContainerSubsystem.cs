namespace PhantomBrigade.Data
{
    public class DataContainerSubsystem : DataContainer
    {
    }
}
