/*
 * Advances entities along simple straight-line motion each time the simulation time component
 * changes, using the simulation delta time. For each entity in the group, motion along its facing
 * and any constant force are summed into a new position. Facing is then optionally turned toward
 * the motion, and the position is replaced. Previous position is only read here, so the motion
 * direction is measured from wherever it was last stored.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class SimpleMotionSystem : ReactiveSystem<CombatEntity>
	{
		readonly CombatContext _combat;
		readonly IGroup<CombatEntity> simpleMovementGroup;
		/// <summary>
		/// GetEntities reuses this list on each run instead of allocating a new one.
		/// </summary>
		private List<CombatEntity> entityBuffer = new List <CombatEntity>();
		
		public SimpleMotionSystem (Contexts contexts) : base (contexts.combat)
		{
			_combat = contexts.combat;

			simpleMovementGroup = _combat.GetGroup (CombatMatcher
				.AllOf (CombatMatcher.MovementSpeedCurrent, CombatMatcher.Facing, CombatMatcher.Position, CombatMatcher.PreviousPosition)
				.AnyOf (CombatMatcher.SimpleForce, CombatMatcher.SimpleMovement, CombatMatcher.SimpleFaceMotion, CombatMatcher.RotationSpeedCurrent));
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
			var entitiesSimpleMotion = simpleMovementGroup.GetEntities(entityBuffer);
			float deltaTime = _combat.simulationDeltaTime.f;

			for (int i = 0; i < entitiesSimpleMotion.Count; i ++)
			{
				var targetEntity = entitiesSimpleMotion[i];
				var position = entitiesSimpleMotion[i].position.v;
				var positionOld = entitiesSimpleMotion[i].previousPosition.v;
				var positionNew = position;

				// Example: facing (0,0,1), speed 5 and delta 0.1 move the entity 0.5 along z.
				if (targetEntity.SimpleMovement)
				{
					positionNew += targetEntity.facing.v * targetEntity.movementSpeedCurrent.f * deltaTime;
				}

				if (targetEntity.hasSimpleForce)
				{
					positionNew += targetEntity.simpleForce.v * deltaTime;
				}

				if (targetEntity.SimpleFaceMotion)
				{
					// The approximate zero check skips turning when there was no motion, because a
					// zero direction gives nothing to turn toward.
					var motionNotZero = !Mathf.Approximately((positionNew - positionOld).magnitude, 0f);

					if (motionNotZero)
					{
						float rotationSpeed =
							targetEntity.hasRotationSpeedCurrent ? targetEntity.rotationSpeedCurrent.f : DataShortcuts.sim.defaultRotationSpeed;

						var motionDirection = Utilities.GetDirection(positionOld, positionNew);
						// RotateTowards turns by at most deltaTime * rotationSpeed radians, so 0.1
						// and 3 allow at most 0.3 radians. A magnitude delta of zero leaves the
						// vector's length as it was.
						var facing = Vector3.RotateTowards(targetEntity.facing.v, motionDirection, deltaTime * rotationSpeed, 0f);
						targetEntity.ReplaceFacing(facing);
						targetEntity.ReplaceRotation(Quaternion.LookRotation(facing));
					}
				}

				// Position is replaced even when unchanged, and that still counts as a component
				// replacement for reactive collectors.
				targetEntity.ReplacePosition(positionNew);
			}
		}
	}
}
