/*
 * Stores a reference to a Unity Collision object on an entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class TriggerOtherCollision : IComponent
    {
        public Collision c;
    }
}
