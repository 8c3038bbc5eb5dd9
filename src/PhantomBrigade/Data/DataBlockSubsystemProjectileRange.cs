using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds range flags for a projectile, both false by default, with a multiplier for the destroy
    /// range that defaults to 1.
    /// </summary>
    public class DataBlockSubsystemProjectileRange
    {
        public bool deactivateBeforeRange;
        public bool destroyAfterRange;
        public float destroyAfterRangeMultiplier = 1f;
    }
}
