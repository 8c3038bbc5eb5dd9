using System;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	/// <summary>
	/// Succeeds when the presence of at least one usable weapon part matches m_value, so false
	/// checks for an unarmed unit.
	/// </summary>
	[Serializable]
	public class BTCondition_CheckCanUseWeapon: BTNodeWithoutState
	{
		[YamlForce]
		private bool m_value;

		public override string DebugText => $"CheckCanUseWeapon({m_value})";

		public BTCondition_CheckCanUseWeapon()
		{
		}

		public BTCondition_CheckCanUseWeapon(bool p_value)
		{
			m_value = p_value;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var combat = IDUtility.GetCombatEntity(p_myEntity.contextLinkCombat.id);
			if (combat == null)
				return BTStatus.Failed;

			var persistent = IDUtility.GetLinkedPersistentEntity(combat);
			if (persistent == null)
				return BTStatus.Failed;

			// Ignore equipment that has a part tag indicating it's e.g. a command module or anything else not functioning as a weapon

			// Ignore destroyed parts and parts without integrity when checking the part count

			var hasWeapon = false;
			var partsInUnit = EquipmentUtility.GetPartsInUnit(persistent);

			// An empty part list leaves hasWeapon false, which succeeds only when m_value is
			// false.
			if (partsInUnit.Count > 0)
			{
				foreach (var partEntity in partsInUnit)
				{
					// A part counts only if it has integrity left, is functional, not wrecked or
					// destroyed, not tagged as a non-weapon and has a primary activation
					// subsystem.
					if (partEntity.integrityNormalized.f > 0f &&
						partEntity.isFunctional &&
						!partEntity.isWrecked &&
						!partEntity.isDestroyed &&
						!EquipmentUtility.IsPartTaggedAs(partEntity, "aihint_notaweapon") &&
						partEntity.hasPrimaryActivationSubsystem)
					{
						hasWeapon = true;
						// One qualifying part is enough, so the scan stops early.
						break;
					}
				}
			}

			if (hasWeapon != m_value)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
