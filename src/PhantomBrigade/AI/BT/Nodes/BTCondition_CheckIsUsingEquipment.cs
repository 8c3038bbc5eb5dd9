/*
 * Succeeds when whether the unit is partway through a planned equipment use matches m_value. It is
 * the equipment-use counterpart of the planned-move check.
 */
using System;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckIsUsingEquipment: BTNodeWithoutState
	{
		[YamlForce]
		private bool m_value;

		public override string DebugText => $"CheckIsUsingEquipment({m_value})";

		public BTCondition_CheckIsUsingEquipment()
		{
		}

		public BTCondition_CheckIsUsingEquipment(bool p_value)
		{
			m_value = p_value;
		}

		private bool IsOccupied(AIEntity p_myEntity)
		{
			return AIUtility.GetIsInMiddleOfPlannedEquipmentUse(p_myEntity);
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (IsOccupied(p_myEntity) != m_value)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
