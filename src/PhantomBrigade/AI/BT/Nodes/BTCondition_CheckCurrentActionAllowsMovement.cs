/*
 * Succeeds when the answer to "may this unit move during its current action" matches m_value. The
 * answer uses the equipment use in progress, or else the suggested one.
 */
using System;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckCurrentActionAllowsMovement: BTNodeWithoutState
	{
		[YamlForce]
		private bool m_value;

		public override string DebugText => $"CheckCurrentActionAllowsMovement({m_value})";

		public BTCondition_CheckCurrentActionAllowsMovement()
		{
		}

		public BTCondition_CheckCurrentActionAllowsMovement(bool p_value)
		{
			m_value = p_value;
		}

		private bool IsMovementAllowed(AIEntity p_myEntity)
		{
			// If no equipment use is underway, the suggested use stands in for it.
			var actionCurrent = AIUtility.GetCurrentEquipmentUse(p_myEntity);
			if (actionCurrent == AIActionType.None)
			{
				// With neither a current nor a suggested action, nothing restricts movement, so
				// movement counts as allowed.
				if (p_myEntity.hasSuggestedEquipmentUse)
					actionCurrent = p_myEntity.suggestedEquipmentUse.suggestion.m_actionType;
				else
					return true;
			}

			return AIUtility.GetActionAllowsMovement(actionCurrent, p_myEntity);
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (m_value != IsMovementAllowed(p_myEntity))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
