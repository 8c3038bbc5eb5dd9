/*
 * Describes a box by a half-size vector and a center vector, so the full extent on each axis is
 * twice halfSize.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class BoxCollision : IComponent
	{
		public Vector3 halfSize;
		public Vector3 center;
	}
}
