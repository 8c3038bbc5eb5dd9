namespace PhantomBrigade.Data
{
    public class DataContainerAssetPool : DataContainer
    {
    }
}
