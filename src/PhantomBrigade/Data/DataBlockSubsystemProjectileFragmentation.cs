using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds the fragment count for a projectile, 0 by default.
    /// </summary>
    public class DataBlockSubsystemProjectileFragmentation
    {
        public int count = 0;
    }
}
