/*
 * Turns the blackboard's stored target id into a combat entity through IDUtility for tree nodes,
 * giving null when the AI entity or its blackboard is missing.
 */
using System;

namespace PhantomBrigade.AI.BT.Nodes {
	// Gets an entity from the blackboard
	[Serializable]
	public class VariableSource_BlackboardTarget : IVariableSource<CombatEntity> {
		public CombatEntity GetValue(AIEntity p_entity) {
			if (p_entity == null || !p_entity.hasAgentBehaviorBlackboard)
				return null;

			return IDUtility.GetCombatEntity(p_entity.agentBehaviorBlackboard.targetId);
		}

		public override string ToString() {
			return VariableSourceUtility.GetVariableDebugString("BlackboardTarget");
		}
	}
}
