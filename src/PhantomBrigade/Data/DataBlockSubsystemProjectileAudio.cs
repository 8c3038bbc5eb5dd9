using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds audio names for projectile impact and deactivation, both null by default.
    /// </summary>
    public class DataBlockSubsystemProjectileAudio
    {
        public string onImpact;
        public string onDeactivation;
    }
}
