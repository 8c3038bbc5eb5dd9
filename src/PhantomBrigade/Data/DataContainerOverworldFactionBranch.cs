namespace PhantomBrigade.Data
{
    public class DataContainerOverworldFactionBranch : DataContainer
    {
    }
}
