/*
 * Handles an agent reaching its destination. When convoy redirect is enabled in the overworld
 * settings, it gathers static entities resident in the agent's province of origin that belong to
 * the Invaders faction, are not the target just reached, and carry one of the configured
 * reassignment tags. It then writes a random pick into the agent's blackboards as its new target
 * and movement destination. With no candidate, or with redirect disabled, the agent is destroyed
 * instead. Agents without a persistent entity are ignored.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using Content.Code.Utility;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders {
    // Reports the fact of movement completion of an agent. Depending on settings, the agent is either redirected to another valid destination or destroyed on arrival.  
    [Commander ("movement_complete")]
    public class CommanderMovementComplete : Commander {
        /// <summary>
        /// Static buffer shared by every call; it is cleared at the start of each redirect pass
        /// rather than reallocated.
        /// </summary>
        private static List<OverworldEntity> validDestinations = new List<OverworldEntity> ();
        public override void RespondTo (Vector3 intelPosition, OverworldEntity intelSource, OverworldEntity intelTarget) {
            var overworldContext = Contexts.sharedInstance.overworld;
            // Returns without touching the agent when intelSource has no linked persistent entity,
            // since that entity supplies the province of origin and the log label.
            if (!OverworldUtility.TryGetPersistentEntity (intelSource, out var persistent)) { return; }

            if (DataShortcuts.overworld.aiConvoyRedirect) {
                var destinations = overworldContext.GetEntitiesWithProvinceResidentStatic (persistent.provinceOfOrigin.s);
                validDestinations.Clear ();
                foreach (var entity in destinations) {
                    var destination = IDUtility.GetLinkedPersistentEntity (entity);
                    // Excluding intelTarget means an agent is never redirected to the entity it
                    // was just heading for.
                    if (destination.hasFaction && string.Equals (destination.faction.s, "Invaders") && entity != intelTarget) {
                        var hasValidDestinationTag = false;
                        // One matching tag from the configured list is enough; the loop keeps
                        // scanning after a match, which does not change the outcome.
                        foreach (var tag in DataShortcuts.overworld.aiConvoyReassignmentDestinationTags) {
                            if (entity.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains (tag)) {
                                hasValidDestinationTag = true;
                            }
                        }

                        if (hasValidDestinationTag) {
                            validDestinations.Add (entity);
                        }
                    }
                }

                if (validDestinations.Count > 0) {
                    var destination = validDestinations.GetRandomEntry ();
                    if (DataShortcuts.overworld.logAgentDestinations) {
                        Debug.Log ($"Agent {IDUtility.ToLog (persistent)} has arrived to destination | New destination out of {validDestinations.Count}: {IDUtility.ToLog (destination)}");
                    }

                    // Both blackboard entries are overwritten in place, so the agent survives with
                    // a fresh target id and destination position.
                    intelSource.agentEntityBlackboard.entityData["target_entity"] = destination.id.id;
                    intelSource.agentDataBlackboard.vectorData["movement_destination"] = destination.position.v;
                } else {
                    if (DataShortcuts.overworld.logAgentDestinations) {
                        Debug.LogWarning ($"Agent {IDUtility.ToLog (persistent)} has arrived to destination | No valid target available, destroying agent");
                    }
                    OverworldUtility.TryDestroySite (intelSource);
                }
            } else {
                // Unlike the no-candidate branch, this log is not gated by logAgentDestinations,
                // and it is written after the destroy call.
                OverworldUtility.TryDestroySite (intelSource);
                Debug.Log ($"Agent {IDUtility.ToLog (persistent)} has arrived to destination | Redirection disabled, destroying agent...");
            }
        }
    }
}
