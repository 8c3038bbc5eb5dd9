/*
 * State machine action that, on each run, passes the entity, the timerDone message name and the
 * aiPursuitTimeLimit value to OverworldFSMUtil.TimedMessage.
 */
using System;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.FSM.OverworldFSMCommands {
    [Serializable]
    public class TimedMessage : OverworldStateMachineFunction {
        public string timerDone;
        public float aiPursuitTimeLimit;
        
        public override void Run (OverworldEntity entity) {
            OverworldFSMUtil.TimedMessage (entity, timerDone, aiPursuitTimeLimit);
        }
    }
}
