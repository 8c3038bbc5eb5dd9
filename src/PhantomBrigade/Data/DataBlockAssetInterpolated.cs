namespace PhantomBrigade.Data
{
    public class DataBlockAssetInterpolated
    {
    }
}
