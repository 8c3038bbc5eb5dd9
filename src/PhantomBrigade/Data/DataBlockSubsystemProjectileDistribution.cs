using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds the sample count for projectile distribution, 1 by default.
    /// </summary>
    public class DataBlockSubsystemProjectileDistribution
    {
        public int samples = 1;
    }
}
