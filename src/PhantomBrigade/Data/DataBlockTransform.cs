using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Saved pose of an overworld entity. Rotation is kept as Euler angles; the last detected
    /// position is only present when the entity had one.
    /// </summary>
    [Serializable]
    public class DataBlockTransform
    {
        public Vector3 position;
        public Vector3 rotation;
        public DataBlockSavedVector3 positionDetected;
    }
}
