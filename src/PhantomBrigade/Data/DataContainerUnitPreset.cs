namespace PhantomBrigade.Data
{
    public class DataContainerUnitPreset : DataContainer
    {
    }
}
