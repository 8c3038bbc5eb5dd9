namespace PhantomBrigade.Data
{
    public class DataContainerPartPreset : DataContainer
    {
    }
}
