/*
 * Handles intel routed under the "player_lost" commander key by queueing a "player_lost" message
 * on the source entity, but only when that entity has an agent state machine; the intel position
 * and target are ignored.
 */
using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders
{
    [Commander("player_lost")]
    public class CommanderPlayerLost : Commander
    {
        public override void RespondTo(Vector3 intelPosition, OverworldEntity intelSource, OverworldEntity intelTarget)
        {
            if (intelSource.hasAgentStateMachine)
            {
                OverworldFSMUtil.QueueMessage(intelSource, "player_lost");
            }
        }
    }
}
