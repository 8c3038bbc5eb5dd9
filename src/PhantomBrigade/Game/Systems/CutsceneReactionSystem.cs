/*
 * Reacts whenever the CutsceneInProgress flag is set or cleared on the game context. It hides
 * world visuals and UI when a cutscene starts and restores them when it ends. On the end of a
 * cutscene it also flags disposable units and their equipment as destroyed, and in combat it
 * returns physics to manual stepping and restores the player's simulation time scale. Outside
 * combat it unloads any active area. Branches are chosen from the current game state string in
 * IDUtility.
 */
using Entitas;
using Cinemachine;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using UnityEngine;

namespace PhantomBrigade.Game.Systems
{
    public class CutsceneReactionSystem : ReactiveSystem<GameEntity>
    {
        readonly GameContext game;
        readonly PersistentContext persistent;
        readonly OverworldContext overworld;
        readonly CombatContext combat;

        readonly IGroup<PersistentEntity> persistentGroup;
        readonly IGroup<EquipmentEntity> equipmentGroup;
        readonly IGroup<OverworldEntity> overworldGroup;
        readonly IGroup<OverworldActionEntity> overworldActionGroup;
        readonly IGroup<CombatEntity> combatGroup;
        readonly IGroup<ActionEntity> actionGroup;
        readonly IGroup<InputEntity> inputGroup;
        readonly IGroup<AIEntity> aiGroup;

        /// <summary>
        /// Units tagged as disposable outside cutscenes; these are cleared when a cutscene ends.
        /// </summary>
        private readonly IGroup<PersistentEntity> unitsDisposableGroup;

        public CutsceneReactionSystem(Contexts contexts) : base(contexts.game)
        {
            game = contexts.game;
            persistent = contexts.persistent;
            overworld = contexts.overworld;
            combat = contexts.combat;

            persistentGroup = contexts.persistent.GetGroup(PersistentMatcher.Id);
            equipmentGroup = contexts.equipment.GetGroup(EquipmentMatcher.Id);
            overworldGroup = contexts.overworld.GetGroup(OverworldMatcher.Id);
            overworldActionGroup = contexts.overworldAction.GetGroup(OverworldActionMatcher.Id);
            combatGroup = contexts.combat.GetGroup(CombatMatcher.Id);
            actionGroup = contexts.action.GetGroup(ActionMatcher.Id);
            inputGroup = contexts.input.GetGroup(InputMatcher.Id);
            aiGroup = contexts.aI.GetGroup(AIMatcher.Id);

            unitsDisposableGroup = persistent.GetGroup(PersistentMatcher
                .AllOf(PersistentMatcher.UnitTag, PersistentMatcher.DisposableOutsideCutscene));
        }

        protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context)
        {
            // Fires on both add and remove, so this one system handles both the start and the end
            // of a cutscene.
            return context.CreateCollector(GameMatcher.CutsceneInProgress.AddedOrRemoved());
        }

        protected override bool Filter(GameEntity entity)
        {
            // Every collected entity is accepted, and Execute does not read the list.
            return true;
        }

        protected override void Execute (List<GameEntity> entities)
        {
            // Reads the flag's current value rather than the collected entities, so if the flag
            // flips twice in one frame only the final state is acted on.
            bool cutsceneStarting = game.isCutsceneInProgress;
            string gameState = IDUtility.gameState;
            Debug.Log("Reacting to cutscene " + (cutsceneStarting ? "starting" : "ending") + " | Game state: " + gameState);
            
            // Delete anything in the persistent context that might be disposable outside cutscenes; run when the cutscene finishes
            if (!cutsceneStarting)
            {
                // GetEntities returns an array, so setting flags inside the loop does not disturb
                // the iteration.
                foreach (var unitEntity in unitsDisposableGroup.GetEntities())
                {
                    // Deleting unit equipment
                    var equipment = EquipmentUtility.GetPartsInUnit(unitEntity);
                    foreach (var eq in equipment)
                    {
                        // Each part's subsystems are flagged first, then the part itself, and
                        // after all parts the unit.
                        var subsystems = EquipmentUtility.GetSubsystemsInPart(eq);
                        foreach (var se in subsystems)
                        {
                            se.isDestroyed = true;
                        }
                        eq.isDestroyed = true;
                    }

                    unitEntity.isDestroyed = true;
                }
            }                      

            // Each state flag is a separate string check against the current game state.
            bool inOverworld = IDUtility.IsGameState("overworld");
            bool inBaseCrawler = IDUtility.IsGameState("basecrawler");
            bool inCombat = IDUtility.IsGameState("combat");

            // Make sure that overworld visuals are not interactable and their tweens are paused during cutscenes
            // -- lines and markers are now handled by the visualizer rebuild because they used to persist all kinds of visual junk that does not belong
            if (inOverworld)
            {
                if (cutsceneStarting)
                {
                    // At the start of a cutscene, overworld visuals, world vector lines and
                    // overworld world UI are all hidden.
                    Overworld.Systems.OverworldBootstrap.DisableVisuals();
                    CIHelperVectorLinesWorld.SetVisible(false);
                    WorldUIOverworld.SetActive(false);
                }
                else
                {
                    Overworld.Systems.OverworldBootstrap.EnableVisuals();
                    CIHelperVectorLinesWorld.SetVisible(true);
                    WorldUIOverworld.SetActive(true);
                }
            }

            if (inCombat)
            {
                if (cutsceneStarting)
                {
                    // Hides the combat view root and each combat overlay layer while the cutscene
                    // plays.
                    AddCombatViewSystem.parent.gameObject.SetActive(false);
                    CIHelperVectorLines.SetVisible(false);
                    PhantomBrigade.Combat.CIHelperWorldMarkers.SetMarkersVisible(false);
                    CIHelperOverlays.SetVisible(false);
                    WorldUICombat.SetActive(false);
                }
                else
                {
                    AddCombatViewSystem.parent.gameObject.SetActive(true);
                    CIHelperVectorLines.SetVisible(true);
                    PhantomBrigade.Combat.CIHelperWorldMarkers.SetMarkersVisible(true);
                    CIHelperOverlays.SetVisible(true);
                    WorldUICombat.SetActive(true);

                    // Disable automatic physics processing and set sim time scale as chosen by the player
                    Physics.autoSimulation = false;
                    // With automatic simulation and transform syncing off, physics advances only
                    // where the game steps it explicitly.
                    Physics.autoSyncTransforms = false;
                    // Restores the time scale stored on the combat context and reports the same
                    // value to audio under the key time_scale. For example, 0.5 gives half-speed
                    // time and an audio sync value of 0.5.
                    Time.timeScale = combat.simulationTimeScale.f;
                    AudioUtility.CreateAudioSyncUpdate("time_scale", Time.timeScale);
                }
            }
            // Also unload the area loaded for a cutscene when it's done; assumption is that a new area will be explicitly loaded by this point if it's needed
            else if (!cutsceneStarting && game.hasAreaActive)
            {
                // This branch pairs with the combat check. The unload therefore runs at cutscene
                // end in any non-combat state, overworld included, whenever an area is active.
                Debug.LogWarning("Unloading area loaded for cutscene " + game.areaActive.key);
                CombatSceneHelper.ins.areaManager.UnloadArea(false);
            }
        }
    }
}
