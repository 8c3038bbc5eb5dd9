using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders {
    // If breadcrumb detects the player, it enables the detection trigger in its state machine - it will then request investigation.   
    [Commander ("player_detected")]
    public class CommanderPlayerDetected : Commander {
        public override void RespondTo (Vector3 intelPosition, OverworldEntity intelSource, OverworldEntity intelTarget) {
            // Sources without a state machine drop the report; the queued message name matches
            // this commander's key.
            if (intelSource.hasAgentStateMachine) {
                OverworldFSMUtil.QueueMessage (intelSource, "player_detected", false);
            }
        }
    }
}
