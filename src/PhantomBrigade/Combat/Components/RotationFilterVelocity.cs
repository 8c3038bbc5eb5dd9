/*
 * Holds one Quaternion value on an entity in the Combat context.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class RotationFilterVelocity : IComponent
    {
        public Quaternion q;
    }
}
