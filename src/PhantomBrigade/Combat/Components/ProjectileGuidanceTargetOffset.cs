/*
 * Holds one two-component Vector2 offset on a Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class ProjectileGuidanceTargetOffset : IComponent
    {
    	public Vector2 v;
    }
}
