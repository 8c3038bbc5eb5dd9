/*
 * Decides whether a unit group slot activates. IsPassed runs up to four gates in order: state
 * requirements, checks on the player base, checks on the combat site target, and checks on the
 * province containing that target. The first failure returns false. A gate is skipped when its
 * list is null, but an entity the gate needs being absent fails it. With log set, each outcome is
 * written as a warning naming the parent step key and the slot index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
	public class DataBlockScenarioSlotCheck
	{
		[HideInInspector, YamlIgnore, NonSerialized]
		public DataBlockScenarioUnitGroup parentSlot;
        
		public bool log;
		public SortedDictionary<string, bool> stateRequirements;
		public List<IOverworldValidationFunction> checksBase;
		public List<IOverworldValidationFunction> checksTarget;
		public List<IOverworldValidationFunction> checksProvince;

		public bool IsPassed()
		{
			// Null and empty requirement sets are both skipped. The check lists below are skipped
			// only when null.
			if (stateRequirements != null && stateRequirements.Count > 0)
			{
				bool stateMet = ScenarioUtility.AreStateRequirementsPassed(stateRequirements, null);
            
				if (!stateMet)
				{
					if (log)
						Debug.LogWarning($"Step {parentSlot?.parentStep?.key} unit group slot {parentSlot?.index} skipped: state requirement check not passed");
					return false;
				}
			}
        
			if (checksBase != null)
			{
				// An empty but non-null checksBase still requires the player base to exist. Its
				// absence returns false without any log message.
				PersistentEntity baseEntity = IDUtility.playerBasePersistent;
				if (baseEntity == null)
					return false;

				foreach (IOverworldValidationFunction check in checksBase)
				{
					// Null entries in a check list are skipped, not treated as failures.
					if (check != null && !check.IsValid(baseEntity))
					{
						if (log)
							Debug.LogWarning($"Step {parentSlot?.parentStep?.key} unit group slot {parentSlot?.index} skipped: player base didn't pass the condition {check.GetType().Name}");
						return false;
					}
				}
			}
        
			if (checksTarget != null)
			{
				// Both the target and province gates start from the combat site link on the
				// persistent context.
				PersistentEntity targetEntity = IDUtility.GetPersistentEntity(Contexts.sharedInstance.persistent.combatSiteLink.persistentID);
				if (targetEntity == null)
					return false;

				foreach (IOverworldValidationFunction check in checksTarget)
				{
					if (check != null && !check.IsValid(targetEntity))
					{
						if (log)
							Debug.LogWarning($"Step {parentSlot?.parentStep?.key} unit group slot {parentSlot?.index} skipped: target {targetEntity.ToLog()} didn't pass the condition {check.GetType().Name}");
						return false;
					}
				}
			}
        
			if (checksProvince != null)
			{
				// The province is reached in a chain: combat site entity, then its linked
				// overworld entity, then the province key at that entity. When the target has no
				// overworld entity, the key passed on is null.
				PersistentEntity targetEntity = IDUtility.GetPersistentEntity(Contexts.sharedInstance.persistent.combatSiteLink.persistentID);
				OverworldEntity targetOverworldEntity = IDUtility.GetLinkedOverworldEntity(targetEntity);
				string targetProvinceKey = targetOverworldEntity != null ? DataHelperProvince.GetProvinceKeyAtEntity(targetOverworldEntity) : null;
				PersistentEntity provinceEntity = IDUtility.GetPersistentEntity(targetProvinceKey);
            
				if (provinceEntity == null)
					return false;

				foreach (IOverworldValidationFunction check in checksProvince)
				{
					if (check != null && !check.IsValid(provinceEntity))
					{
						if (log)
							Debug.LogWarning($"Step {parentSlot?.parentStep?.key} unit group slot {parentSlot?.index} skipped: province {provinceEntity.ToLog()}  didn't pass the condition {check.GetType().Name}");
						return false;
					}
				}
			}

			// Reached only when every present gate passed. Success is also logged as a warning,
			// not as info.
			if (log)
				Debug.LogWarning($"Step {parentSlot?.parentStep?.key} unit group slot {parentSlot?.index} will be activated, all checks passed");

			return true;
		}
    }
}
