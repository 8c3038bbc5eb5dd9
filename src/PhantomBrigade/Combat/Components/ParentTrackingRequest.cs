/*
 * Carries a reference to a Unity Transform on a Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class ParentTrackingRequest : IComponent
    {
        public Transform parent;
    }
}
