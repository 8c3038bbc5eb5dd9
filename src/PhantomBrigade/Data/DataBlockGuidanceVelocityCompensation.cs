using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How a guided projectile leads a moving target: within the distance range (x to y), the
    /// aim point is moved by the target's velocity and against the projectile's own, over a few
    /// iterations.
    /// </summary>
    public class DataBlockGuidanceVelocityCompensation
    {
        public Vector2 rangeLimit = new Vector2 (10f, 200f);
        public int iterations = 1;
        public float selfVelocityProjection;
        public float selfVelocityCompensation = 1f;
        public float targetVelocityCompensation = 1f;
    }
}
