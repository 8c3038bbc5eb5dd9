/*
 * Places units at their requested spawn point when a SpawnRequest component is added. Each
 * requested entity looks up the spawn point entity by ID and copies its position and rotation into
 * every current, previous, target and projected pose component, so nothing starts interpolating
 * from an older place. If the point is missing, only a warning is logged and the entity is left as
 * it was. The request component is not removed here.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class SpawnSystem : ReactiveSystem<CombatEntity>
	{
		readonly CombatContext _context;

		public SpawnSystem (Contexts contexts) : base (contexts.combat)
		{
			_context = contexts.combat;
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SpawnRequest.Added ());
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasSpawnRequest;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			for (int i = 0; i < entities.Count; ++i)
			{
				var targetEntity = entities[i];
				var targetEntityPersistent = IDUtility.GetLinkedPersistentEntity(targetEntity);
				var pointID = targetEntity.spawnRequest.pointID;
				var entityPoint = ContextsExtensions.GetEntityWithSpawnPoint(_context, pointID);

				if (entityPoint != null)
				{
					var pos = entityPoint.position.v;
					var rot = entityPoint.rotation.q;
					// This is the point's forward axis. For example, a 90 degree yaw gives
					// (1,0,0), which becomes the target facing and both direction targets.
					var fwd = rot * Vector3.forward;

					targetEntity.ReplacePreviousPosition(pos);
					targetEntity.ReplacePreviousRotation(rot);
					targetEntity.ReplaceTargetFacing(fwd);

					targetEntity.ReplacePosition(pos);
					targetEntity.ReplacePositionTarget(pos);
					targetEntity.ReplaceRotation(rot);

					targetEntity.ReplaceSecondaryRotation(rot);
					targetEntity.ReplaceDirectionTargetPrimary(fwd, 0f);
					targetEntity.ReplaceDirectionTargetSecondary(fwd, 0f);

					targetEntity.ReplaceProjectedPosition(pos);
					targetEntity.ReplaceProjectedRotation(rot);
				}
				else
				{
					Debug.LogWarning("Failed to spawn unit " + targetEntityPersistent.nameInternal.s + " due to spawn point " + targetEntity.spawnRequest.pointID + " not being found");
				}
			}
		}
	}
}
