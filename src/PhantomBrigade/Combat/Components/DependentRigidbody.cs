/*
 * Holds a plain UnityEngine Rigidbody reference, not the RigidbodyObjectPooled type that
 * AuthoritativeRigidbody stores.
 */
using Entitas;
using UnityEngine;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class DependentRigidbody : IComponent
	{
		public Rigidbody rb;
	}
}
