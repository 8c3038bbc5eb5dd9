/*
 * Reacts to action entities whose start time is set: for each one with an owner that can still be
 * found, it runs the action data's modification events and functions, then reschedules any
 * attached strike. Entitas collects the entities when the StartTime component is added, which
 * includes replacing it. Execute then receives the ones that still pass Filter.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Combat.Systems
{
	public class ActionModificationSystem : ReactiveSystem<ActionEntity>
	{
		public ActionModificationSystem(Contexts contexts) : base(contexts.action)
		{
		}

		protected override bool Filter(ActionEntity entity)
		{
			return entity != null && entity.isEnabled && !entity.isDestroyed && !entity.isDisposed && entity.hasDataLinkAction;
		}

		protected override ICollector<ActionEntity> GetTrigger(IContext<ActionEntity> context)
		{
			return context.CreateCollector(ActionMatcher.StartTime.Added());
		}

		protected override void Execute(List<ActionEntity> actionsModified)
		{
			for (int i = 0; i < actionsModified.Count; i++)
			{
				ActionEntity actionEntity = actionsModified[i];
				DataContainerAction data = actionEntity.dataLinkAction.data;
				bool hasActionOwner = actionEntity.hasActionOwner;
				// Actions without an owner are left untouched. So are actions whose owner's combat
				// entity or linked persistent entity can no longer be found, because both the
				// events and the functions run against that combat entity.
				if (hasActionOwner)
				{
					CombatEntity combatEntity = IDUtility.GetCombatEntity(actionEntity.actionOwner.combatID);
					PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
					bool isOwnerMissing = combatEntity == null || linkedPersistentEntity == null;
					if (isOwnerMissing)
					{
						continue;
					}
					bool hasEventsOnModification = data.dataCore.eventsOnModification != null;
					if (hasEventsOnModification)
					{
						DataHelperAction.InvokeEventsOnModification(combatEntity, actionEntity);
					}
					bool hasFunctionsOnModification = data.dataCore.functionsOnModification != null;
					if (hasFunctionsOnModification)
					{
						foreach (ICombatActionExecutionFunction combatActionExecutionFunction in data.dataCore.functionsOnModification)
						{
							combatActionExecutionFunction.Run(combatEntity, actionEntity);
						}
					}
					bool isStrikeAttached = actionEntity.isStrikeAttached;
					if (isStrikeAttached)
					{
						// This is checked again because Filter does not test for StartTime. The
						// strike is rescheduled from the action's id and its current start time.
						bool hasStartTime = actionEntity.hasStartTime;
						if (hasStartTime)
						{
							CombatStrikeHelper.RescheduleStrikeFromAction(actionEntity.id.id, actionEntity.startTime.f);
						}
					}
				}
			}
		}
	}
}
