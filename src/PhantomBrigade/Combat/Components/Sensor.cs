using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// A unique component, so the Combat context holds at most one Sensor position vector.
	/// </summary>
	[Unique]
	[Combat]
	public sealed class Sensor : IComponent
	{
		public Vector3 position;
	}
}
