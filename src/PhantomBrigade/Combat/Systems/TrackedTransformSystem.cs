/*
 * Copies position and rotation from linked Unity transforms into combat entity components whenever
 * simulation time changes. The TrackedPosition and TrackedRotation flags choose which values are
 * read, and destroyed entities are left out by the group. Each change shifts the old component
 * value into its previous counterpart before storing the new one.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class TrackedTransformSystem : ReactiveSystem<CombatEntity>
	{
		IGroup <CombatEntity> trackedEntityGroup;
		CombatContext _combatContext;
		/// <summary>
		/// GetEntities refills this list on each run instead of allocating a new one.
		/// </summary>
		private List<CombatEntity> entityBuffer = new List <CombatEntity>();

		public TrackedTransformSystem (Contexts contexts) : base (contexts.combat)
		{
			_combatContext = contexts.combat;
			trackedEntityGroup = _combatContext.GetGroup(CombatMatcher.AllOf(CombatMatcher.TrackedTransform).AnyOf(CombatMatcher.TrackedPosition, CombatMatcher.TrackedRotation).NoneOf(CombatMatcher.Destroyed));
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
			var trackedEntities = trackedEntityGroup.GetEntities(entityBuffer);

			for (int i = 0; i < trackedEntities.Count; i ++)
			{
				var entity = trackedEntities[i];
				var transform = trackedEntities[i].trackedTransform.t;

				if (transform == null)
				{
					// A destroyed Unity object compares equal to null. Removing the link drops the
					// entity from the group for later runs.
					entity.RemoveTrackedTransform();
					continue;
				}

				if (entity.TrackedPosition)
				{
					// On first sight, both previous and current values are added from the
					// transform, so the comparison below finds no change that frame.
					if (!entity.hasPreviousPosition)
					{
						entity.AddPreviousPosition(transform.position);
					}

					if (!entity.hasPosition)
					{
						entity.AddPosition(transform.position);
					}
				
					// Unity's vector and quaternion inequality is approximate, so tiny drifts are
					// ignored. On a real change, the old value moves to previous before the new
					// one is stored.
					if (transform.position != entity.position.v)
					{
						entity.ReplacePreviousPosition(entity.position.v);
						entity.ReplacePosition(transform.position);
					}
				}

				if (entity.TrackedRotation)
				{
					if (!entity.hasPreviousRotation)
					{
						entity.AddPreviousRotation(transform.rotation);
					}

					if (!entity.hasRotation)
					{
						entity.AddRotation(transform.rotation);
					}

					if (transform.rotation != entity.rotation.q)
					{
						entity.ReplacePreviousRotation(entity.rotation.q);
						entity.ReplaceRotation(transform.rotation);
					}
				}
			}
		}
	}
}
