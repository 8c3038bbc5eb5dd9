/*
 * Tests whether the target is inside or outside the engagement range of one AI action. The
 * target's current position is measured against this unit's planned position, not its current one.
 * The range comes from AIUtility.GetOptimalRangeForAction and is narrowed by m_rangeType before
 * the comparison. The node fails when there is no target or it has no position.
 */
using System;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckActionEngagementRange: BTNodeWithoutState
	{
		[YamlForce]
		private IVariableSource<CombatEntity> m_targetSource;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private BTUtils.RangeType m_rangeType;
		[YamlForce]
		private AIActionType m_actionType;

		public override string DebugText => $"CheckActionEngagementRange({m_targetSource}, {m_checkType}, {m_rangeType}, {m_actionType})";

		public BTCondition_CheckActionEngagementRange()
		{
		}

		public BTCondition_CheckActionEngagementRange(IVariableSource<CombatEntity> p_targetSource, BTUtils.CompareType p_checkType, BTUtils.RangeType p_rangeType, AIActionType p_actionType)
		{
			this.m_targetSource = p_targetSource;
			this.m_checkType = p_checkType;
			this.m_rangeType = p_rangeType;
			this.m_actionType = p_actionType;
		}
		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var target = m_targetSource.GetValue(p_myEntity);

			if (target == null || !target.hasPosition)
				return BTStatus.Failed;

			var targetPosition = target.position.v;
			var myPosition = AIUtility.GetPlannedPosition(p_myEntity);

			// Squared distance is compared with a squared range so no square root is needed. For
			// example, a range of 30 becomes 900, and a target 20 away gives 400.
			var distanceToTargetSq = (targetPosition - myPosition).sqrMagnitude;

			var actionEngagementRange = AIUtility.GetOptimalRangeForAction(p_myEntity, m_actionType);
			var actionEngagementRangeTarget = BTUtils.GetRangeByType(actionEngagementRange, m_rangeType);
			// Squaring the range keeps both sides in the same units. Comparing the raw range with
			// a squared distance would wrongly pass or fail at most distances.
			if (!BTUtils.Compare(distanceToTargetSq, m_checkType, actionEngagementRangeTarget * actionEngagementRangeTarget))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
