namespace PhantomBrigade.Data
{
    public class DataContainerOverworldAction : DataContainer
    {
    }
}
