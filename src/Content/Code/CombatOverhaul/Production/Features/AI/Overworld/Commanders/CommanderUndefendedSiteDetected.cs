/*
 * Reacts to intel about a province-resident target whose province owner is not the player faction
 * and whose province is not the one currently at war. It stores the target's id and the intel
 * position on the source's blackboards and queues an "undefended_site" message.
 */
using PhantomBrigade;
using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders
{
    [Commander("undefended_site")]
    public class CommanderUndefendedSiteDetected : Commander
    {
        public override void RespondTo(Vector3 intelPosition, OverworldEntity intelSource, OverworldEntity intelTarget)
        {
            if (intelTarget != null && intelSource != null && intelTarget.hasProvinceResidentStatic)
            {
                if (IDUtility.GetPersistentEntity(intelTarget.provinceResidentStatic.provinceNameInternal).faction.s != Factions.player)
                {
                    if (!Contexts.sharedInstance.overworld.hasProvinceAtWar || Contexts.sharedInstance.overworld.provinceAtWar.persistentID != intelTarget.provinceCurrent.persistentID)
                    {
                        // Both blackboard entries are set before the message is queued, so they
                        // are in place whenever the message is handled.
                        intelSource.agentEntityBlackboard.entityData["target_entity"] = intelTarget.id.id;
                        intelSource.agentDataBlackboard.vectorData["movement_destination"] = intelPosition;
                        OverworldFSMUtil.QueueMessage(intelSource, "undefended_site");
                    }
                }
            }
        }
    }
}
