namespace PhantomBrigade.Data
{
    /// <summary>
    /// Splash damage of a projectile: the falloff exponent over the radius, and the effects of
    /// the detonation (scaled), the area and each hit.
    /// </summary>
    public class DataBlockProjectileSplashDamage
    {
        public float exponent = 2f;
        public string fxDetonation;
        public float fxDetonationScale = 1f;
        public string fxArea;
        public string fxHit;
    }
}
