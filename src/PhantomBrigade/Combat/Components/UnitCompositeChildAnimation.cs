/*
 * Holds a start time, a duration and a target pose, so the animation window ends at startTime plus
 * duration.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class UnitCompositeChildAnimation : IComponent
    {
	    public float startTime;
	    public float duration;

	    public Vector3 positionTarget;
	    public Quaternion rotationTarget;
    }
}
