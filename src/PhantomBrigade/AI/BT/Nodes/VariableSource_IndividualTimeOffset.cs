using System;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    // Returns the approximate time at which an individual agent should execute an action within the turn
    [Serializable]
    public class VariableSource_IndividualTimeOffset : IVariableSource<float>
    {
		[YamlForce]
		private AIActionType m_actionTypeTimeBuffer;

		public VariableSource_IndividualTimeOffset() {
			m_actionTypeTimeBuffer = AIActionType.None;
		}
		public VariableSource_IndividualTimeOffset(AIActionType p_type) {
			m_actionTypeTimeBuffer = p_type;
		}

        /// <summary>
        /// The type argument is not read; the duration always comes from the stored action type.
        /// </summary>
        public float GetActionDuration(AIEntity p_entity, AIActionType p_type)
        {
            // None means no action is tied to this offset, so it is treated as taking no time.
            if (m_actionTypeTimeBuffer == AIActionType.None)
                return 0;

            string action = AIUtility.GetActionFromTable(p_entity, m_actionTypeTimeBuffer);
            if (string.IsNullOrEmpty(action))
                return 0;

            var entry = DataMultiLinker<DataContainerAction>.GetEntry(action, true);
            if (entry == null)
                return 0;

            return entry.dataCore.duration;
        }

        public float GetValue(AIEntity p_entity)
        {
            // Units with no time offset on their blackboard act at the start of the turn.
            if (p_entity == null || !p_entity.hasAgentBlackboardIndividualTimeOffset)
                return 0;

            // how long if the action selected?
            var actionduration = GetActionDuration(p_entity, m_actionTypeTimeBuffer);

            // how far into the turn is my start offset?
            float targetTimeOffset = p_entity.agentBlackboardIndividualTimeOffset.value;

            // The turn length is read from the shared combat context on every call, so a changed
            // turn length applies at once.
            float turnLength = Contexts.sharedInstance.combat.turnLength.i;

            // A duration equal to the turn length still passes this check and yields zero through
            // the multiplier.
            if (actionduration > turnLength)
                return 0; // action is longer than a turn. Just go at once.

            // time "left" before I can execute my action in the turn
            return (turnLength - actionduration) * (targetTimeOffset / turnLength);
        }

		public override string ToString() {
			return VariableSourceUtility.GetVariableDebugString("IndividualTimeOffset");
		}
	}
}
