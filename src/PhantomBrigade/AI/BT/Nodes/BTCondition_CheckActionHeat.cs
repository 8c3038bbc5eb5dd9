/*
 * Predicts whether using an action would push the unit's heat past its maximum. It adds the
 * action's heat delta to the current heat and compares the sum with heatMax using m_checkType.
 */
using System;
using PhantomBrigade.AI.Components;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckActionHeat: BTNodeWithoutState
	{
		public enum ThresholdType
		{
			HeatMax,
			VentThreshold,
		}

		[YamlForce]
		private AIActionType m_actionType;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private ThresholdType m_thresholdType;

		public override string DebugText => $"CheckActionHeat({m_actionType}, {m_checkType}, {m_thresholdType})";

		public BTCondition_CheckActionHeat()
		{
		}

		public BTCondition_CheckActionHeat(AIActionType p_actionType, BTUtils.CompareType p_checkType, ThresholdType p_checkThresholdType)
		{
			m_actionType = p_actionType;
			m_checkType = p_checkType;
			m_thresholdType = p_checkThresholdType;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var heatInfo = AIUtility.GetHeatInfo(p_myEntity);
			// A unit that reports no positive heat capacity cannot be judged, so the node fails.
			if (heatInfo.heatMax <= 0f)
				return BTStatus.Failed;

			var deltaHeat = AIUtility.GetHeatDeltaForAction(p_myEntity, m_actionType);
			var heatThreshold = heatInfo.heatMax;

			// For example, current heat 60 plus a delta of 50 gives 110, which is compared against
			// a maximum of 100.
			if (!BTUtils.Compare(heatInfo.currentHeat + deltaHeat, m_checkType, heatThreshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
