namespace PhantomBrigade.Data
{
    public class DataBlockProjectileSplashImpact
    {
    }
}
