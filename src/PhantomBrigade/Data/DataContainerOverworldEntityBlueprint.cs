namespace PhantomBrigade.Data
{
    public class DataContainerOverworldEntityBlueprint : DataContainer
    {
    }
}
