/*
 * Compares the unit's heat as a fraction of its maximum against m_checkThreshold, which is
 * therefore a ratio rather than raw heat.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckHeat: BTNodeWithoutState
	{
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_checkThreshold;

		public override string DebugText => $"CheckHeat({m_checkType}, {m_checkThreshold})";

		public BTCondition_CheckHeat()
		{
		}

		public BTCondition_CheckHeat(BTUtils.CompareType p_checkType, float p_checkThreshold)
		{
			this.m_checkType = p_checkType;
			this.m_checkThreshold = p_checkThreshold;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var heatInfo = AIUtility.GetHeatInfo(p_myEntity);
			// This guard prevents a division by zero or by a negative maximum below.
			if (heatInfo.heatMax <= 0f)
				return BTStatus.Failed;

			// For example, heat 45 with a maximum of 60 gives 0.75.
			if (!BTUtils.Compare(heatInfo.currentHeat / heatInfo.heatMax, m_checkType, m_checkThreshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
