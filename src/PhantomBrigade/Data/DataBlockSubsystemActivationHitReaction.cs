using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds a hit reaction force, 1 by default.
    /// </summary>
    public class DataBlockSubsystemActivationHitReaction
    {
        public float force = 1f;
    }
}
