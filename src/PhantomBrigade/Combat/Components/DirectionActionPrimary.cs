/*
 * Stores a single Vector3 value on an entity in the Combat context.
 */
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class DirectionActionPrimary : IComponent
	{
		public Vector3 v;
	}
}
