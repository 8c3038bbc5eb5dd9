/*
 * Holds a reference to a Unity Collider as a Combat component.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class TriggerSource : IComponent
    {
        public Collider c;
    }
}
