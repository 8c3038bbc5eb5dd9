/*
 * Recomputes one overworld danger level whenever any entity's AI state or player detection status
 * changes, and sends it to the audio layer as a music sync value. The entities that triggered the
 * run are not inspected. Instead, each run rescans the whole group of live AI agents, so the level
 * reflects all of them at once. A cached last level keeps a change that leaves the level the same
 * from sending another audio update.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class AIAudioLinkSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Live entities that have a blueprint link, an AI state and a position. Execute scans this
        /// group, not the triggered list.
        /// </summary>
        private IGroup<OverworldEntity> entitiesWithAI;
        /// <summary>
        /// Reused buffer that GetEntities fills, so a run does not allocate a fresh array.
        /// </summary>
        private readonly List<OverworldEntity> entityBuffer = new List<OverworldEntity>();

        /// <summary>
        /// Starts at -1, which no computed level can equal, so the first run always sends an
        /// update.
        /// </summary>
        private int dangerLevelLast = -1;

        public AIAudioLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
            entitiesWithAI = contexts.overworld.GetGroup
            (
                OverworldMatcher
                    .AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.AgentAIState, OverworldMatcher.Position)
                    .AnyOf(OverworldMatcher.PlayerDetectionStatus, OverworldMatcher.AgentAIState)
                    .NoneOf(OverworldMatcher.Destroyed)
            );
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AnyOf(OverworldMatcher.AgentAIState, OverworldMatcher.PlayerDetectionStatus)); 
        }

        /// <summary>
        /// Accepts every collected entity, because the collected list only serves to wake the
        /// system.
        /// </summary>
        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            this.entitiesWithAI.GetEntities(entityBuffer);
            // Levels are 0 for calm, 1 for investigating and 2 for alerted. For example, agents
            // that are Idle, Investigating and Alerted give 2, while Idle and Investigating alone
            // give 1.
            int dangerLevel = 0;
            foreach (OverworldEntity entity in entityBuffer)
            {
                AgentAIState.StateDescription stateAI = 
                    entity.hasAgentAIState ? 
                        entity.agentAIState.state : 
                        AgentAIState.StateDescription.Idle;
                var stateDetection = 
                    entity.hasPlayerDetectionStatus ? 
                        entity.playerDetectionStatus.state : 
                        PlayerDetectionStatus.DetectionState.None;
                // The loop stops at the first entity that is Alerted; an investigating entity
                // sets level 1 and the scan goes on.
                if (stateAI == AgentAIState.StateDescription.Alerted)
                {
                    dangerLevel = 2;
                    break;
                }
                bool isInvestigating = stateDetection == PlayerDetectionStatus.DetectionState.InProgress ||
                                       stateAI == AgentAIState.StateDescription.Investigating;
                if (isInvestigating)
                {
                    dangerLevel = 1;
                    continue;
                }
            }

            // Pushes only on a change. If the last level was 1, a new 1 sends nothing, while a new
            // 2 is stored and sent.
            if (dangerLevelLast != dangerLevel)
            {
                dangerLevelLast = dangerLevel;
                AudioUtility.CreateAudioSyncUpdate("music_worldmap_danger", dangerLevel);
            }
        }
    }
}
