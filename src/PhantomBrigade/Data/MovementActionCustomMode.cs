using UnityEngine;
using PhantomBrigade.Combat.Configs;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Views;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The two raycast variants differ only in direction: down or forward.
    /// </summary>
    public enum MovementActionCustomMode
    {
        Linear,
        LinearRaycastDown,
        LinearRaycastForward,
    }
}
