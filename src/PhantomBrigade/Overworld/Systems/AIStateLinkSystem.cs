/*
 * Pushes each changed AI state to the entity's view and overlay. Once a game is loaded, it also
 * raises map popups and an alert sound for the new state. Investigating and Alerted each get a
 * popup, and only Alerted also plays a sound, whose key is chosen from the entity's state machine
 * info.
 */
using Entitas;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Overworld.Components;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class AIStateLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public AIStateLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AgentAIState); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Only entities with a view component pass, but the view reference inside may still be
            // null, hence the ?. call below.
            return entity.hasOverworldView;
        }

        protected override void Execute(System.Collections.Generic.List<OverworldEntity> entities)
        {
            // Read once per batch. While no game is loaded, views and overlays still update but
            // popups and sounds are skipped.
            var gameLoaded = IDUtility.IsGameLoaded();
            
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                var view = e.overworldView.view;
                // Falls back to Idle if the state component was removed after the entity was
                // collected.
                var state = e.hasAgentAIState ? e.agentAIState.state : AgentAIState.StateDescription.Idle;
                view?.OnAIState(state);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                if (gameLoaded)
                {
                    // With no position component, the sound is placed at the origin.
                    var position = e.hasPosition ? e.position.v : Vector3.zero;
                    if (state == AgentAIState.StateDescription.Investigating)
                    {
                        CIViewOverworldPopups.AddPopup("ai_investigating", true, e);
                    }
                    else if (state == AgentAIState.StateDescription.Alerted)
                    {
                        CIViewOverworldPopups.AddPopup("ai_alerted", true, e);
                        // The aggressive key is the default and is kept when no state machine info
                        // is found. Summoning help is checked first, so it picks the
                        // non-aggressive key whatever isAggressive says. The site variant applies
                        // only when the entity is neither summoning help nor aggressive.
                        string soundKeyAlert = "ui_map_detection_alerted_aggressive";
                        var aiStateMachineInfo = DataHelperOverworldFSM.GetInfoFromEntity(e);
                        if (aiStateMachineInfo != null)
                        {
                            if (aiStateMachineInfo.isSummoningHelp)
                            {
                                soundKeyAlert = "ui_map_detection_alerted_non_aggressive";
                            }
                            else if (!aiStateMachineInfo.isAggressive)
                            {
                                soundKeyAlert = "ui_map_detection_alerted_non_aggressive_site";
                            }
                        }
                        AudioUtility.CreateAudioEvent(soundKeyAlert, position);
                    }
                }
            }
        }
    }
}
