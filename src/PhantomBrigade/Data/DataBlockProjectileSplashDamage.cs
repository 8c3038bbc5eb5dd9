namespace PhantomBrigade.Data
{
    public class DataBlockProjectileSplashDamage
    {
    }
}
