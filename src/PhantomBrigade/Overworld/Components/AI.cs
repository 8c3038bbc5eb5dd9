/*
 * Declares the Entitas components that hold overworld AI state: intel links, orders, cooldowns,
 * blackboards, a behavior tree, a state machine, an alert state and a shared message store for
 * state machines. LastKnownPlayerLocation and StateMachineMessages are Unique, so the Overworld
 * context holds at most one of each. The rest attach per entity. The only logic here is
 * MessageInfo's validity check, which matches a message to an entity and to a state generation.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;
using PhantomBrigade.AIOverworld.BT;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.AI;

namespace PhantomBrigade.Overworld.Components
{
    /// <summary>
    /// Unique, so a single position v and its time value serve the whole context.
    /// </summary>
    [Overworld, Unique]
    public sealed class LastKnownPlayerLocation : IComponent { public Vector3 v; public float time; }

    [Overworld]
    public sealed class AICommanderNotification : IComponent { public string message; }

    [Overworld]
    public sealed class AIIntelSource : IComponent { public int overworldID; }

    [Overworld]
    public sealed class AIIntelTarget : IComponent { public int overworldID; }

    [Overworld]
    public sealed class RecoveryCooldown : IComponent { public float f; }

    [Overworld]
    public sealed class ReinforcementCooldown : IComponent { public float f; }

    [Overworld]
    public sealed class PreviousAIOrder : IComponent { public string behaviorKey; }

    [Overworld]
    public sealed class CurrentAIOrder : IComponent { public string behaviorKey; }

    [Overworld]
    public sealed class AIAgent : IComponent { }

    [Overworld]
    public sealed class AIAgentTestPosition : IComponent { public Vector3 v; }

    [Overworld]
    public sealed class AgentEntityBlackboard : IComponent { public Dictionary<string, int> entityData; }

    [Overworld]
    public sealed class AgentDataBlackboard : IComponent 
    { 
        public Dictionary<string, float> floatData;
        public Dictionary<string, Vector3> vectorData;
    }

    [Overworld]
    public sealed class AgentBehavior : IComponent { public BehaviorTree Tree; }

    [Overworld]
    public sealed class AgentStateMachine : IComponent
    {
        public FastFSM<OverworldFSMData> stateMachine;
        public int currentStateId;
        /// <summary>
        /// MessageInfo.genId is compared with this in CheckIsMessageValid, so a state-specific
        /// message stops matching once this value differs from the one it was stamped with.
        /// </summary>
        public int stateGenId;
    }

    [Overworld]
    public sealed class AgentAIState : IComponent 
    { 
        public StateDescription state;
        /// <summary>
        /// Calm is the first member, so a new state defaults to Calm. Idle and NA stand for
        /// entities without an AI state.
        /// </summary>
        public enum StateDescription { Calm, Investigating, Alerted, Idle, NA }
    }

    [Overworld, Unique]
    public sealed class StateMachineMessages : IComponent
    {
        public class MessageInfo
        {
            public int entId;
            public string msg;
            public int genId;
            public float timestamp;
            public bool cleanupFlag;

            /// <summary>
            /// A negative genId makes a message apply to any state generation, while zero or above
            /// ties it to exactly one.
            /// </summary>
            public bool IsStateSpecific => genId >= 0;
            /// <summary>
            /// A negative timestamp marks an untimed message, and zero or above marks a timed one.
            /// </summary>
            public bool IsTimedMessage => timestamp >= 0;

            /// <summary>
            /// Checks in order: a message flagged for cleanup fails, a message for another entity
            /// fails, and a state-specific message fails if its generation differs. For example,
            /// genId 3 against currentStateGenId 4 fails, but genId -1 passes for any generation.
            /// The timestamp plays no part here.
            /// </summary>
            public bool CheckIsMessageValid(int entId, int currentStateGenId)
            {
                if (cleanupFlag)
                    return false;

                if (this.entId != entId)
                    return false;

                if (IsStateSpecific && genId != currentStateGenId)
                    return false;

                return true;
            }
        }

        public List<MessageInfo> messagesToAdd;
        public List<MessageInfo> messagesInstant;
        public List<MessageInfo> messagesTimed;
    }
}
