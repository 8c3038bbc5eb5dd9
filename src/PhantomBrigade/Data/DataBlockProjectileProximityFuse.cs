namespace PhantomBrigade.Data
{
    /// <summary>
    /// A proximity fuse of a projectile; an inert fuse doesn't detonate before the projectile
    /// has hit something.
    /// </summary>
    public class DataBlockProjectileProximityFuse
    {
        public bool inertBeforeHit;
        public float distance = 1f;

        /// <summary>
        /// Only the targeted unit sets the fuse off; with triggerWithoutEntity, nearing the target
        /// point does too.
        /// </summary>
        public bool targetExclusive;
        public bool triggerWithoutEntity;
    }
}
