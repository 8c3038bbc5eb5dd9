namespace PhantomBrigade.Data
{
    public class DataContainerOverworldMemory : DataContainer
    {
    }
}
