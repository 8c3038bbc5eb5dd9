/*
 * Two reactive systems link combat entities to pooled rigidbodies. On each simulation time change,
 * the first copies every rigidbody's position, rotation, forward and velocity into its entity's
 * components. When such an entity is marked destroyed, the second returns its pooled rigidbody to
 * the pool held by ScheduledAttackSystem.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
	public class AuthoritativeRigidbodySystem : ReactiveSystem<CombatEntity>
	{
		CombatContext combat;
		IGroup<CombatEntity> group;

		public AuthoritativeRigidbodySystem(Contexts contexts) : base(contexts.combat)
		{
			combat = contexts.combat;
			// Only entities that have all four components are synced, so an entity with a
			// rigidbody but no rotation or facing is left untouched.
			group = combat.GetGroup (CombatMatcher.AllOf (CombatMatcher.AuthoritativeRigidbody, CombatMatcher.Position, CombatMatcher.Rotation, CombatMatcher.Facing));
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SimulationTime);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.hasSimulationTime;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			var collectedEntities = group.GetEntities();
			float dt = combat.simulationDeltaTime.f;
			// A zero or negative delta means time did not advance, so every entity keeps its
			// current pose.
			if (dt <= 0f)
				return;

			for (var i = 0; i < collectedEntities.Length; ++i)
			{
				var entity = collectedEntities[i];
				var rb = entity.authoritativeRigidbody.rb.rb;
				var tf = rb.transform;

				// Each previous value is stored before it is overwritten, so the last tick's pose
				// stays readable next to the new one; swapping the order would make both equal.
				entity.ReplacePreviousPosition (entity.position.v);
				entity.ReplacePosition (rb.position);
				entity.ReplacePreviousRotation (entity.rotation.q);
				entity.ReplaceRotation (tf.rotation);
				entity.ReplaceFacing (tf.forward);
				entity.ReplaceVelocity (rb.velocity);
			}
		}
	}

	public class AuthoritativeRigidbodyCleanupSystem : ReactiveSystem<CombatEntity>
	{
		public AuthoritativeRigidbodyCleanupSystem (Contexts contexts) : base (contexts.combat)
		{
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (Matcher<CombatEntity>.AllOf (CombatMatcher.Destroyed, CombatMatcher.AuthoritativeRigidbody));
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.isDestroyed && entity.hasAuthoritativeRigidbody;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			for (int i = 0; i < entities.Count; i++)
			{
				var entity = entities[i];
				var rbPooled = entity.authoritativeRigidbody.rb;
				ScheduledAttackSystem.rigidbodyPool.Return (rbPooled);
			}
		}
	}
}
