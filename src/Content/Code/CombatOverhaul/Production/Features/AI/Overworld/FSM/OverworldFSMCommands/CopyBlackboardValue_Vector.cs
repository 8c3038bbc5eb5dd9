/*
 * State machine action that copies a vector blackboard entry from key fromVal to key toVal on the
 * running entity. It does nothing if the blackboard or the source key is missing.
 */
using System;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.FSM.OverworldFSMCommands {
    [Serializable]
    public class CopyBlackboardValue_Vector : OverworldStateMachineFunction {
        public string fromVal;
        public string toVal;

        public override void Run (OverworldEntity ent) {
            if (!ent.hasAgentDataBlackboard) { return; }
            var agentDataBlackboard = ent.agentDataBlackboard;
            if (!agentDataBlackboard.vectorData.ContainsKey(fromVal)) { return; }
            // The indexer overwrites toVal if it already exists and adds it otherwise.
            agentDataBlackboard.vectorData[toVal] = agentDataBlackboard.vectorData[fromVal];
        }
    }
}
