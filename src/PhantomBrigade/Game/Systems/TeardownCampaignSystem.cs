using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Data;

namespace PhantomBrigade.Game.Systems
{
    /// <summary>
    /// Handles a campaign teardown request. It clears session visuals, audio, overlays and cached
    /// lookups, forces the controller into the main menu state, and then destroys every entity in
    /// the session contexts.
    /// </summary>
    public class TeardownCampaignSystem : ReactiveSystem<GameEntity>
    {
        readonly GameContext game;
        readonly PersistentContext persistent;

        readonly IGroup<PersistentEntity> persistentGroup;
        readonly IGroup<EquipmentEntity> equipmentGroup;
        readonly IGroup<OverworldEntity> overworldGroup;
        readonly IGroup<OverworldActionEntity> overworldActionGroup;
        readonly IGroup<CombatEntity> combatGroup;
        readonly IGroup<ActionEntity> actionGroup;
        readonly IGroup<InputEntity> inputGroup;
        readonly IGroup<AIEntity> aiGroup;

        public TeardownCampaignSystem(Contexts contexts) : base(contexts.game)
        {
            game = contexts.game;
            persistent = contexts.persistent;
            persistentGroup = contexts.persistent.GetGroup(PersistentMatcher.Id);
            equipmentGroup = contexts.equipment.GetGroup(EquipmentMatcher.Id);
            overworldGroup = contexts.overworld.GetGroup(OverworldMatcher.Id);
            overworldActionGroup = contexts.overworldAction.GetGroup(OverworldActionMatcher.Id);
            combatGroup = contexts.combat.GetGroup(CombatMatcher.Id);
            actionGroup = contexts.action.GetGroup(ActionMatcher.Id);
            inputGroup = contexts.input.GetGroup(InputMatcher.Id);
            aiGroup = contexts.aI.GetGroup(AIMatcher.Id);
        }

        protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context)
        {
            return context.CreateCollector(GameMatcher.TeardownOfCampaignRequested.Added());
        }

        protected override bool Filter(GameEntity entity)
        {
            return true;
        }

        protected override void Execute (List<GameEntity> entities)
        {
            // Clearing the request first consumes it. The collector fires only on Added, so a
            // later request can set the flag again and retrigger.
            game.isTeardownOfCampaignRequested = false;
            UnityEngine.Debug.LogWarning("Game session teardown | Current state: " + IDUtility.gameState);

            // Remove reference save data tied to current session to prevent accidental corruption
            if (persistent.hasDataKeySave)
            {
                // Dropping the save key detaches the current session from its save data before any
                // entities are destroyed.
                persistent.RemoveDataKeySave();
            }
            
            // Removed cached state because this will be used to prevent procedural calls that try to clear visuals/music/etc very late in the game
            IDUtility.ResetCache();
            
            // Stop all audio
            AudioUtility.CreateAudioEvent("stop_all");

            // Clear tutorial overlays
            CIViewTutorial.ins.TryExit(null);

            // Clear other overlays
            CIViewTutorialHint.instances["HintMain"].TryExit(null);
            CIViewTutorialHint.instances["HintConditional"].TryExit(null);

            // Clear overworld visuals and systems explicitly
            // -- this is done reactively elsewhere but adding here in case it fails and visuals remain
            CIViewOverworldOverlays.ins.ClearEverything();
            CIHelperVectorLinesWorld.ins.ClearEverything();
            WorldUIOverworld.ClearEverything();
            WeatherManager.instance.ResetAtmosphere();

            // Clear combat overlay too, just in case
            CIViewOverlayButtons.ins.TryExit(null);

            EquipmentUtility.ClearPreviewEntities();
            AssetPoolUtility.ReturnAllInstances();

            CIViewOverworldNav.ins.SetCombatMode(false);
            CIViewOverworldState.ins.OnWarStops();
            Overworld.Systems.OverworldAIPatrolSystem.ResetLookups();
            Overworld.Systems.OverworldAIConvoySystem.ResetLookups();

            // Set current controller state to main menu and blow it away right away so any backlogged state checks will see "mainmenu"
            game.ReplaceGameControllerStatePopRequest("mainmenu");
            // The state change is processed right away and before any entity is destroyed. State
            // checks that run during destruction therefore already see "mainmenu".
            GameController.ProcessRequestsImmediately();

            // Delete all game session entites almost immediately, otherwise various game actions might try to see if this session info is present and crash
            DestroyEntitiesInGroup(persistentGroup);
            DestroyEntitiesInGroup(equipmentGroup);
            DestroyEntitiesInGroup(overworldGroup);
            DestroyEntitiesInGroup(overworldActionGroup);
            DestroyEntitiesInGroup(combatGroup);
            DestroyEntitiesInGroup(actionGroup);
            DestroyEntitiesInGroup(inputGroup);
            DestroyEntitiesInGroup(aiGroup);
        }

        /// <summary>
        /// Prefers flagging entities destroyed so that cleanup systems handle them. It falls back
        /// to Destroy() when the entity type has no Destroyed flag. GetEntities returns an array,
        /// so destroying entities does not alter the collection being looped over.
        /// </summary>
        private void DestroyEntitiesInGroup<T>(IGroup<T> group, bool reactivelyIfPossible = true) where T : class, IEntity
        {
            // The choice depends only on the entity type, so it is made once per call and not per
            // entity.
            bool destroyReactively = reactivelyIfPossible && typeof(IDestroyedEntity).IsAssignableFrom(typeof(T));
            T[] entities = group.GetEntities();
            
            if (destroyReactively)
            {
                foreach (var entity in entities)
                {
                    ((IDestroyedEntity)entity).isDestroyed = true;
                }
            }
            else
            {
                foreach (var entity in entities)
                {
                    entity.Destroy();
                }
            }
        }
    }
}
