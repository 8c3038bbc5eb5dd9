namespace PhantomBrigade.Data
{
    public class DataContainerSubsystemHardpoint : DataContainer
    {
    }
}
