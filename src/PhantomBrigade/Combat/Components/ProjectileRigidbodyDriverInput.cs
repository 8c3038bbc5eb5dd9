/*
 * Groups three float inputs, yaw, pitch and throttle, together on one Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class ProjectileRigidbodyDriverInput : IComponent
    {
	    public float yaw;
	    public float pitch;
	    public float throttle;
    }
}
