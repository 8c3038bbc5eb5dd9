/*
 * Hands tree nodes the blackboard's raw target id without resolving it, giving IDUtility.invalidID
 * when the AI entity or its blackboard component is missing.
 */
using System;

namespace PhantomBrigade.AI.BT.Nodes
{
    // Gets the target ID from the blackboard
    [Serializable]
    public class VariableSource_BlackboardTargetID : IVariableSource<int>
    {
        public int GetValue(AIEntity p_entity)
        {
            if (p_entity == null || !p_entity.hasAgentBehaviorBlackboard)
                return IDUtility.invalidID;

            return p_entity.agentBehaviorBlackboard.targetId;
        }

		public override string ToString() {
			return VariableSourceUtility.GetVariableDebugString("BlackboardTargetID");
		}
	}
}
