/*
 * Queues string messages for overworld agents' state machines in one shared message component, and
 * switches an agent's state machine to a new state. Both queue methods create that component with
 * three empty lists on first use and append only to messagesToAdd. Each message stores the agent's
 * state generation id. TransitionToState increments that id and then flags the agent's messages
 * that no longer pass their validity check. Afterwards it applies the new state's order, speed
 * tween, entry commands and AI state.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Overworld.Components;
using Content.Code.CombatOverhaul.Production.Features.AI.Overworld.FSM.OverworldFSMCommands;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;

public static class OverworldFSMUtil
{
    public static void QueueMessage(OverworldEntity ent, string msg, bool stateSpecific = false)
    {
        OverworldContext c = Contexts.sharedInstance.overworld;
        if (!c.hasStateMachineMessages)
        {
            // Creates the add, instant and timed lists empty on first use.
            c.ReplaceStateMachineMessages(new List<StateMachineMessages.MessageInfo>(), new List<StateMachineMessages.MessageInfo>(), new List<StateMachineMessages.MessageInfo>());
        }

        // Agents without a state machine are recorded with generation 0.
        int genId = ent.hasAgentStateMachine ? ent.agentStateMachine.stateGenId : 0;

        // When stateSpecific is false the generation is stored as -1 instead of the current one.
        // The timestamp is -1 in every case.
        c.stateMachineMessages.messagesToAdd.Add(new StateMachineMessages.MessageInfo()
        {
            entId = ent.id.id,
            msg = msg,
            genId = stateSpecific ? genId : -1,
            timestamp = -1
        });
    }

    public static void TimedMessage(OverworldEntity ent, string msg, float timeInterval)
    {
        OverworldContext c = Contexts.sharedInstance.overworld;
        // Without simulation time nothing is queued, and no message component is created.
        if (!c.hasSimulationTime)
            return;
        
        if (!c.hasStateMachineMessages)
        {
            c.ReplaceStateMachineMessages(new List<StateMachineMessages.MessageInfo>(), new List<StateMachineMessages.MessageInfo>(), new List<StateMachineMessages.MessageInfo>());
        }

        int genId = ent.hasAgentStateMachine ? ent.agentStateMachine.stateGenId : 0;
        // The absolute due time: current time 12.5 with interval 3 stores 15.5.
        float timestamp = c.simulationTime.f + timeInterval;

        // Timed messages always carry the current generation, with no option to store -1.
        c.stateMachineMessages.messagesToAdd.Add(new StateMachineMessages.MessageInfo()
        {
            entId = ent.id.id,
            msg = msg,
            genId = genId,
            timestamp = timestamp,
        });
    }

    public static bool TransitionToState(OverworldEntity ent, AgentStateMachine fsmComponent, int stateId)
    {
        OverworldContext c = Contexts.sharedInstance.overworld;
        // An invalid id returns false before any state or generation changes.
        if (!FastFSM.IsValidID(stateId))
            return false;

        fsmComponent.currentStateId = stateId;
        // The generation is raised before anything else, so messages queued under the previous
        // state become stale for this entity.
        fsmComponent.stateGenId += 1;
        OverworldFSMData stateData = fsmComponent.stateMachine.GetLinkedData(fsmComponent.currentStateId);

        // A state without linked data stops here after only the id and generation change: no
        // order, tween, cleanup or commands.
        if (stateData == null)
            return true;

        //assign AI order
        if (!string.IsNullOrEmpty(stateData.order))
            ent.ReplaceCurrentAIOrder(stateData.order);

        // speed mult & tween
        float currentSpeedMult = ent.hasMovementSpeedMultiplier ? ent.movementSpeedMultiplier.f : 1f;
        // The tween starts from the current multiplier, or from 1 when the entity has none.
        ent.ReplaceMovementSpeedMultiplierTween(currentSpeedMult, stateData.speedMultiplierTarget, stateData.speedMultiplierHoldTime, stateData.speedMultiplierRampTime, 0f);

        //clean up messages from old state
        if (c.hasStateMachineMessages)
        {
            // collect earmarked messages
            StateMachineMessages messages = c.stateMachineMessages;
            int entId = ent.id.id;
            
            // Marks rather than removes. Only this entity's messages that fail validation against
            // the new generation are flagged, and every list is scanned.
            void MarkMessagesForCleanup(List<StateMachineMessages.MessageInfo> queue, int entId, int currentGenId)
            {
                foreach (var message in queue)
                {
                    if (message.entId == entId && !message.CheckIsMessageValid(entId, currentGenId))
                    {
                        message.cleanupFlag = true;
                    }
                }
            }

            MarkMessagesForCleanup(messages.messagesToAdd, entId, fsmComponent.stateGenId);
            MarkMessagesForCleanup(messages.messagesInstant, entId, fsmComponent.stateGenId);
            MarkMessagesForCleanup(messages.messagesTimed, entId, fsmComponent.stateGenId);
        }

        //execute commands
        if (stateData.entryCommands != null)
        {
            // Entry commands run in list order, after stale messages have been flagged.
            foreach (OverworldStateMachineFunction command in stateData.entryCommands)
            {
                command.Run(ent);
            }
        }

        //assign node
        ent.ReplaceAgentAIState(stateData.aiState);
        return true;
    }
}
