/*
 * Grants the railgun combo achievement when a destroyed action that belongs to a friendly unit
 * used a part tagged spec_penetration and recorded three or more IDs in its penetrate-contacts
 * list. Any Destroyed addition on an action entity starts a scan of every action entity that
 * currently has Destroyed, not only the collected ones. Each scanned action that has an owner and
 * penetration contacts has its contact list cleared after the check.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;

using Cinemachine;

namespace PhantomBrigade.Combat.Systems
{
	public class RailgunComboSystem : ReactiveSystem<ActionEntity>
	{
		/// <summary>
		/// Static, so the group is shared by every instance and reassigned whenever one is
		/// constructed.
		/// </summary>
		static IGroup<ActionEntity> actionGroup;
		
		public RailgunComboSystem (Contexts contexts) : base (contexts.action)
		{
			actionGroup = contexts.action.GetGroup(ActionMatcher.AllOf(ActionMatcher.Destroyed));
		}

		protected override ICollector<ActionEntity> GetTrigger (IContext<ActionEntity> context)
		{
			return context.CreateCollector(ActionMatcher.Destroyed.Added());
		}

		protected override bool Filter (ActionEntity entity)
		{
			return true;
		}

		protected override void Execute (List<ActionEntity> entities)
		{
			foreach (var entity in actionGroup)
			{
				if (entity.hasActionOwner)
				{
					var entityCombat = IDUtility.GetCombatEntity(entity.actionOwner.combatID);
					var entityPersistent = IDUtility.GetLinkedPersistentEntity(entityCombat);
					bool unitPlayerControlled = CombatUIUtility.IsUnitFriendly(entityPersistent);

					var data = entity.dataLinkAction.data;
					var dataParent = data.dataEquipment;

					EquipmentEntity partEquipmentEntity = null;
					
					if (dataParent != null)
					{
						// The part is found by the socket named in the action's equipment data.
						// Without equipment data it stays null, and the achievement check below is
						// skipped.
						partEquipmentEntity = EquipmentUtility.GetPartInUnit(entityPersistent, dataParent.partSocket);
					}

					if (entity.hasRailgunPenetrateContacts)
					{
						if (unitPlayerControlled && partEquipmentEntity != null)
						{
							if (EquipmentUtility.IsPartTaggedAs(partEquipmentEntity, "spec_penetration"))
							{
								// Example: three contacts meet the bar, two do not.
								if (entity.railgunPenetrateContacts.combatIDs.Count >= 3)
								{
									AchievementHelper.UnlockAchievement("railgun_combo");
								}
							}
						}

						// The list is cleared whether or not the check passed, so if the same
						// destroyed action is scanned again on a later run it starts with an empty
						// list.
						entity.railgunPenetrateContacts.combatIDs.Clear();
					}
				}
			}
		}
	}
}
