/*
 * Stores a Vector3 together with a float countdown as one Combat component.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class DirectionTargetSecondary : IComponent
    {
	    public Vector3 v;
		public float countdown;
    }
}
