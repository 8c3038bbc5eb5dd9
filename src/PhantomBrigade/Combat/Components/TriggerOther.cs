/*
 * Holds a reference to a Unity Collider on a Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class TriggerOther : IComponent
    {
        public Collider c;
    }
}
