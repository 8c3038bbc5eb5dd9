using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// Holds a reference to a Unity Transform on an entity in the Combat context.
    /// </summary>
    [Combat]
    public sealed class TrackedTransform : IComponent
    {
        public Transform t;
    }
}
