namespace PhantomBrigade.Data
{
    public class DataBlockProjectileProximityFuse
    {
    }
}
