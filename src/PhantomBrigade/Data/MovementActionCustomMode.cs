using UnityEngine;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Custom movement modes: straight-line, or straight-line with a downward or forward raycast.
    /// </summary>
    public enum MovementActionCustomMode
    {
        Linear,
        LinearRaycastDown,
        LinearRaycastForward,
    }
}
