/*
 * Checks whether the last planned action type equals m_actionType, and succeeds when that answer
 * equals m_checkValue.
 */
using System;
using PhantomBrigade.AI.Components;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckLastActionType: BTNodeWithoutState
	{
		[YamlForce]
		private AIActionType m_actionType;
		[YamlForce]
		private bool m_checkValue;

		public override string DebugText => $"CheckLastActionType({m_actionType}, {m_checkValue})";

		public BTCondition_CheckLastActionType()
		{
		}

		public BTCondition_CheckLastActionType(AIActionType p_actionType, bool p_checkValue)
		{
			m_actionType = p_actionType;
			m_checkValue = p_checkValue;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			// A missing component is treated as None. Checking for None with m_checkValue true
			// therefore succeeds when nothing has been planned yet.
			var actionType = p_myEntity.hasLastPlannedActionType ? p_myEntity.lastPlannedActionType.actionType : AIActionType.None;
			if ((actionType == m_actionType) != m_checkValue)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
