/*
 * Combines a target position vector with a target entity's integer combatID.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class DirectionTargetSource : IComponent
	{
		public Vector3 targetPosition;
		public int targetEntityCombatID;
	}
}
