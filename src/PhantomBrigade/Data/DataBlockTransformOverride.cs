using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds a transform override with a root flag, off by default, and position and rotation
    /// vectors.
    /// </summary>
    public class DataBlockTransformOverride
    {
        public bool root = false;
        public Vector3 position;
        public Vector3 rotation;
    }
}
