/*
 * Succeeds when whether the unit is partway through a planned move equals m_value. Setting m_value
 * to false inverts the check.
 */
using System;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckIsMoving: BTNodeWithoutState
	{
		[YamlForce]
		private bool m_value;

		public override string DebugText => $"CheckIsMoving({m_value})";

		public BTCondition_CheckIsMoving()
		{
		}

		public BTCondition_CheckIsMoving(bool p_value)
		{
			m_value = p_value;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity) != m_value)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
