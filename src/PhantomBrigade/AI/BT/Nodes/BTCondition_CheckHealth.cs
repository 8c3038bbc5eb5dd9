/*
 * Passes when either the unit's overall normalized health or its weakest critical health satisfies
 * the comparison against m_checkThreshold.
 */
using System;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckHealth: BTNodeWithoutState
	{
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_checkThreshold;

		public override string DebugText => $"CheckHealth({m_checkType}, {m_checkThreshold})";

		public BTCondition_CheckHealth()
		{
		}

		public BTCondition_CheckHealth(BTUtils.CompareType p_checkType, float p_checkThreshold)
		{
			m_checkType = p_checkType;
			m_checkThreshold = p_checkThreshold;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var combat = IDUtility.GetCombatEntity(p_myEntity.contextLinkCombat.id);
			if (combat == null)
				return BTStatus.Failed;
			var healthInfo = AIUtility.GetHealthInfo(combat);

			// Both tests must fail for the node to fail. For example, with current 0.8 and
			// critical 0.2, the node succeeds if the comparison holds for 0.2 alone.
			if (!BTUtils.Compare(healthInfo.currentHealthNormalized, m_checkType, m_checkThreshold) &&
				!BTUtils.Compare(healthInfo.minCriticalHealthNormalized, m_checkType, m_checkThreshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
