/*
 * Stores a single Vector3 value as a component on a Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileGuidanceTargetPosition : IComponent
    {
    	public Vector3 v;
    }
}
