namespace PhantomBrigade.Data
{
    public class DataContainerOverworldEventOption : DataContainer
    {
    }
}
