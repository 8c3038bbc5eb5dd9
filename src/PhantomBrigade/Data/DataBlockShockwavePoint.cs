using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One point of a melee shockwave: where it starts relative to the root path, when it lives
    /// (x to y in normalized action time) and how fast it travels forward and outward.
    /// </summary>
    public class DataBlockShockwavePoint
    {
        public Vector3 positionFrom = Vector3.zero;
        public Vector2 lifetime = new Vector2 (0f, 1f);
        public float velocityForward;
        public float velocityRadial;
    }
}
