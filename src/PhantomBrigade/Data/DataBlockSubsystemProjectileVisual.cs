using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds projectile visuals: the impact and deactivation assets are null by default, and the
    /// body asset is created up front.
    /// </summary>
    public class DataBlockSubsystemProjectileVisual
    {
        public DataBlockAssetFactionBased impact;
        public DataBlockAssetFactionBased deactivation;
        public DataBlockAssetProjectile body = new DataBlockAssetProjectile();
    }
}
