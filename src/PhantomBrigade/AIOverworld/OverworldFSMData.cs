/*
 * Declares the per-state data of overworld state machines, plus a static registry of compiled
 * machines keyed by name. The registry fills itself on the first GetFSM by compiling every
 * DataContainerOverworldStateMachine entry from DataMultiLinker. It also keeps optional
 * OverworldFSMInfo flags for each name. GetInfoFromEntity finds those flags through the Name of
 * the machine attached to an entity, which Add sets to the registry key.
 */
using OverworldFSMCommands = Content.Code.CombatOverhaul.Production.Features.AI.Overworld.FSM.OverworldFSMCommands;
using PhantomBrigade.AI;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using System.Collections.Generic;

namespace PhantomBrigade.AIOverworld
{
    [System.Serializable]
    public class OverworldFSMData
    {
        public float speedMultiplierHoldTime;
        public float speedMultiplierRampTime = 1f;
        public float speedMultiplierTarget = 1f;

        public string order = "";

        public List<OverworldFSMCommands.OverworldStateMachineFunction> entryCommands;

        public AgentAIState.StateDescription aiState;
    }

    [System.Serializable]
    public class OverworldFSMInfo
    {
        public bool isAggressive;
        public bool isSummoningHelp;
    }

    public static class DataHelperOverworldFSM
    {
        static readonly Dictionary<string, FastFSM<OverworldFSMData>> stateMachines = new Dictionary<string, FastFSM<OverworldFSMData>>();
        static readonly Dictionary<string, OverworldFSMInfo> stateMachineInfo = new Dictionary<string, OverworldFSMInfo>();

        public static FastFSM<OverworldFSMData> GetFSM(string name)
        {
            // Initialization is lazy and depends on the dictionary being empty. If any machine was
            // added through Add beforehand, Init does not run from here.
            if (stateMachines.Count <= 0)
            {
                Init();
            }
            // An unknown name returns null instead of throwing.
            stateMachines.TryGetValue(name, out FastFSM<OverworldFSMData> fsm);
            return fsm;
        }

        public static void Add(string name, FastFSM<OverworldFSMData> stateMachine, OverworldFSMInfo info = null)
        {
            // Writing the key into the machine's Name lets GetInfoFromEntity find the info again
            // from a live machine.
            stateMachine.Name = name;
            stateMachines[name] = stateMachine;

            // Re-adding a name without info removes info from an earlier registration, so a
            // replaced machine never keeps old flags.
            if (info != null)
            {
                stateMachineInfo[name] = info;
            }
            else if (stateMachineInfo.ContainsKey(name))
            {
                stateMachineInfo.Remove(name);
            }
        }

        public static OverworldFSMInfo GetInfoFromKey(string name)
        {
            if (!string.IsNullOrEmpty(name) && stateMachineInfo.ContainsKey(name))
            {
                return stateMachineInfo[name];
            }
            return null;
        }

        public static OverworldFSMInfo GetInfoFromEntity(OverworldEntity ent)
        {
            // Returns null for a null entity, an entity without a state machine component, or a
            // component with no machine.
            if (ent is null || !ent.hasAgentStateMachine)
            {
                return null;
            }
            var fsm = ent.agentStateMachine.stateMachine;
            if (fsm is null)
            {
                return null;
            }
            return GetInfoFromKey(fsm.Name);
        }

        public static void Init() {
            // Each entry goes through Add, which replaces any machine already stored under the
            // same key.
            foreach (var kvp in DataMultiLinker<DataContainerOverworldStateMachine>.data) {
                Add(kvp.Key, kvp.Value.stateMachine.Compile(), kvp.Value.info);
            }
        }
    }
}
