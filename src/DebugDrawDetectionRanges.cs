/*
 * Hooks a render callback for every camera and caches an Entitas group of overworld entities that
 * are not destroyed and have a position, a persistent-context link and a blueprint link. After the
 * main camera renders, it walks that group and narrows it to entities whose persistent entity
 * belongs to the "Invaders" faction, whose blueprint has processed ranges and which the player has
 * recognized.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using Entitas;
using PhantomBrigade.Overworld.Components;

public class DebugDrawDetectionRanges : MonoBehaviour
{
    IGroup<OverworldEntity> sensingEntitiesGroup;
    void Awake()
    {
        Camera.onPostRender += OnPostRenderCallback;
        sensingEntitiesGroup = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.Position, OverworldMatcher.ContextLinkPersistent, OverworldMatcher.DataLinkOverworldEntityBlueprint).NoneOf(OverworldMatcher.Destroyed));
    }

    /// <summary>
    /// Merges the AI state with the player-detection state and keeps the higher one, relying on the
    /// enum order of StateDescription. Detection maps NotDetected to Calm, InProgress to
    /// Investigating and Detected to Alerted. An entity that is Investigating by AI but Detected by
    /// the player reads as Alerted.
    /// </summary>
    private static AgentAIState.StateDescription GetCombinedAIState(OverworldEntity ent)
    {
        var stateAI = AgentAIState.StateDescription.Calm;
        if (ent.hasAgentAIState)
        {
            stateAI = ent.agentAIState.state;
        }

        if (ent.hasPlayerDetectionStatus)
        {
            PlayerDetectionStatus.DetectionState detectionState = ent.playerDetectionStatus.state;
            AgentAIState.StateDescription stateDetection;
            switch (detectionState)
            {
                case PlayerDetectionStatus.DetectionState.NotDetected:
                    stateDetection = AgentAIState.StateDescription.Calm;
                    break;
                case PlayerDetectionStatus.DetectionState.InProgress:
                    stateDetection = AgentAIState.StateDescription.Investigating;
                    break;
                case PlayerDetectionStatus.DetectionState.Detected:
                    stateDetection = AgentAIState.StateDescription.Alerted;
                    break;
                default:
                    stateDetection = AgentAIState.StateDescription.Calm;
                    break;
            }
            if (stateDetection > stateAI)
            {
                stateAI = stateDetection;
            }
        }

        return stateAI;
    }

    void OnPostRenderCallback(Camera cam)
    {
        // Every camera fires onPostRender, so other cameras are skipped.
        if (cam != Camera.main) { return; }
        foreach (OverworldEntity ent in sensingEntitiesGroup)
        {
            var persistent = ent.GetLinkedPersistentEntity();
            if (persistent != null && persistent.hasFaction && string.Equals("Invaders", persistent.faction.s))
            {
                if (ent.dataLinkOverworldEntityBlueprint.data.rangesProcessed != null)
                {
                    if (ent.isPlayerRecognized)
                    {
                        bool visibleByPlayer = ent.isInPlayerVisionRange;
                    }
                }
            }
        }
    }
}
