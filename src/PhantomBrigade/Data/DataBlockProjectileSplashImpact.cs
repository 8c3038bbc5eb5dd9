namespace PhantomBrigade.Data
{
    /// <summary>
    /// Splash impact (knockback) of a projectile: the falloff exponent over the radius, and
    /// whether it also triggers when the projectile deals damage.
    /// </summary>
    public class DataBlockProjectileSplashImpact
    {
        public float exponent = 2f;
        public bool triggerOnDamage;
    }
}
