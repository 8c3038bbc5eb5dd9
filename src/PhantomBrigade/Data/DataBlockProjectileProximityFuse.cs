namespace PhantomBrigade.Data
{
    /// <summary>
    /// A proximity fuse of a projectile; an inert fuse doesn't detonate before the projectile
    /// has hit something.
    /// </summary>
    public class DataBlockProjectileProximityFuse
    {
        public bool inertBeforeHit;
    }
}
