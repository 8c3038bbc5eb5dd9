/*
 * Succeeds when the unit's strafing state matches m_value.
 */
using System;
using PhantomBrigade.AI.Components;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckIsStrafing: BTNodeWithoutState
	{
		[YamlForce]
		private bool m_value;

		public override string DebugText => $"CheckIsStrafing({m_value})";

		public BTCondition_CheckIsStrafing()
		{
		}

		public BTCondition_CheckIsStrafing(bool p_value)
		{
			m_value = p_value;
		}

		private bool IsStrafing(AIEntity p_myEntity)
		{
			// The only thing that counts as strafing is having a strafe target component.
			var isStrafing = p_myEntity.hasStrafeTarget;

			return isStrafing;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (IsStrafing(p_myEntity) != m_value)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
