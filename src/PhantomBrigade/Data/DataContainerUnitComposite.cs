namespace PhantomBrigade.Data
{
    public class DataContainerUnitComposite : DataContainer
    {
    }
}
