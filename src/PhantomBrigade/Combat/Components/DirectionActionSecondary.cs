/*
 * Holds one Vector3 value per entity as a Combat component.
 */
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class DirectionActionSecondary : IComponent
	{
		public Vector3 v;
	}
}
