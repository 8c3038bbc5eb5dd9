namespace PhantomBrigade.Data
{
    public class DataContainerUnitBlueprint : DataContainer
    {
    }
}
