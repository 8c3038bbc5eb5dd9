/*
 * Writes entity position, rotation or facing, and scale onto linked Unity transforms whenever
 * simulation time changes. Entities are split into two groups by whether they carry a dependent
 * rigidbody. Plain ones only get their transform set, while rigidbody ones also have the body
 * moved to the same pose with MovePosition and MoveRotation. Destroyed entities, and links whose
 * transform or body is gone, are skipped.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
	public class TransformLinkSystem : ReactiveSystem<CombatEntity>
	{
		private readonly CombatContext combat;
		private readonly IGroup<CombatEntity> linkedGroupNormal;
		private readonly IGroup<CombatEntity> linkedGroupRigidbody;
		/// <summary>
		/// Both groups share this list. GetEntities refills it, so the first loop must finish
		/// before the second group is read into it.
		/// </summary>
		private List<CombatEntity> entityBuffer = new List<CombatEntity> ();

		public TransformLinkSystem (Contexts contexts) : base (contexts.combat)
		{
			combat = contexts.combat;

			linkedGroupNormal = combat.GetGroup(
				CombatMatcher.AllOf(CombatMatcher.TransformLink).
				AnyOf(CombatMatcher.Rotation, CombatMatcher.Facing, CombatMatcher.Position).
				NoneOf(CombatMatcher.Destroyed, CombatMatcher.DependentRigidbody));

			linkedGroupRigidbody = combat.GetGroup(
				CombatMatcher.AllOf(CombatMatcher.TransformLink, CombatMatcher.DependentRigidbody).
				AnyOf(CombatMatcher.Rotation, CombatMatcher.Facing, CombatMatcher.Position).
				NoneOf(CombatMatcher.Destroyed));
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SimulationTime);
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasSimulationTime;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			var linkedEntities = linkedGroupNormal.GetEntities(entityBuffer);
		
			for (int i = 0; i < linkedEntities.Count; i++)
			{
				var physicalEntity = linkedEntities[i];
				var physicalEntityTransform = physicalEntity.transformLink.t;

				if (physicalEntityTransform == null)
				{
					continue;
				}

				if (physicalEntity.hasPosition)
				{
					physicalEntityTransform.position = physicalEntity.position.v;
				}

				// Rotation takes priority over facing. Facing is used only when there is no
				// rotation and the facing is non-zero, since a zero look vector has no direction.
				// Example: facing (1,0,0) with world up gives a 90 degree yaw.
				if (physicalEntity.hasRotation)
				{
					physicalEntityTransform.rotation = physicalEntity.rotation.q;
				}
				else if (physicalEntity.hasFacing && physicalEntity.facing.v != Vector3.zero)
				{
					physicalEntityTransform.rotation = Quaternion.LookRotation(physicalEntity.facing.v, Vector3.up);
				}

				// Scale is written to local scale, so any parent scale still multiplies it.
				if (physicalEntity.hasScale)
				{
					physicalEntityTransform.localScale = physicalEntity.scale.v;
				}
			}

			var linkedEntitiesRigidbody = linkedGroupRigidbody.GetEntities(entityBuffer);
		
			for (int i = 0; i < linkedEntitiesRigidbody.Count; i++)
			{
				var physicalEntity = linkedEntitiesRigidbody[i];

				if (physicalEntity.dependentRigidbody.rb == null || physicalEntity.transformLink.t == null)
				{
					continue;
				}

				var rigidbody = physicalEntity.dependentRigidbody.rb;
				var rigidbodyTransform = physicalEntity.transformLink.t;

				if (physicalEntity.hasPosition)
				{
					rigidbodyTransform.position = physicalEntity.position.v;
				}

				if (physicalEntity.hasRotation)
				{
					// The same priority applies here: rotation first, then non-zero facing.
					rigidbodyTransform.rotation = physicalEntity.rotation.q;
				}
				else if (physicalEntity.hasFacing && physicalEntity.facing.v != Vector3.zero)
				{
					rigidbodyTransform.rotation = Quaternion.LookRotation(physicalEntity.facing.v, Vector3.up);
				}

				if (physicalEntity.hasScale)
				{
					rigidbodyTransform.localScale = physicalEntity.scale.v;
				}

				// The body is then sent to the same pose just written onto its transform.
				rigidbody.MovePosition(rigidbodyTransform.position);
				rigidbody.MoveRotation(rigidbodyTransform.rotation);
			}
		}
	}
}
