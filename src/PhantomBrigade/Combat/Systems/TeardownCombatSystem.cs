/*
 * Resets combat state when its systems tear down. Initialize only caches the contexts. TearDown
 * returns pooled assets, destroys every entity in the combat, AI, action and input contexts, and
 * removes combat links from persistent entities. It then clears UI helpers, popups, replay and
 * strike data, unloads the area, hides the scene helper objects, cleans up the custom renderers,
 * forces a garbage collection and resets the time scrub audio value.
 */
using System;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class TeardownCombatSystem : IInitializeSystem, ITearDownSystem
	{
		GameContext game;

		PersistentContext persistent;

		CombatContext combat;

		ActionContext actions;

		AIContext ai;

		InputContext input;

		public void Initialize()
		{
			Contexts contexts = Contexts.sharedInstance;
			game = contexts.game;
			persistent = contexts.persistent;
			combat = contexts.combat;
			actions = contexts.action;
			ai = contexts.aI;
			input = contexts.input;
		}

		public void TearDown()
		{
			AssetPoolUtility.ReturnAllInstances();
			AssetPoolUtility.ReturnAllInstancesStandalone();

			Debug.Log("Interface driven combat teardown triggered");

			// Cleans
			combat.DestroyAllEntities();
			ai.DestroyAllEntities();
			actions.DestroyAllEntities();
			input.DestroyAllEntities();

			persistent.isCombatInProgress = false;
			// Persistent entities are not destroyed here, so only their combat link component is
			// removed.
			foreach (var persistentEntity in persistent.GetEntities(PersistentMatcher.ContextLinkCombat)) {
				persistentEntity.RemoveContextLinkCombat();
			}

			CIHelperVectorLines.ClearEverything();
			CIHelperWorldMarkers.ClearEverything();
			CIHelperOverlays.ClearEverything();
			CIControllerCombat.ClearEverything();

			CIViewCombatAction.ins.TryExit();

			// Clear up data
			CIViewCombatPopups.ins.ClearEverything();
			CombatReplayHelper.ClearData();
			CombatStrikeHelper.OnCombatEnd();

			var areaManager = CombatSceneHelper.ins.areaManager;
			areaManager.UnloadArea(false);

			CombatSceneHelper.ins.segmentHelper.gameObject.SetActive(false);
			CombatSceneHelper.ins.fieldHelper.gameObject.SetActive(false);
			CombatSceneHelper.ins.boundary.gameObject.SetActive(false);
			CombatSceneHelper.ins.background.gameObject.SetActive(false);

			CustomRendering.ECSRenderingBatcher.FullCleanup();
			CustomRendering.PhantomIndirectRenderingSystem.CleanupRenderer();
			System.GC.Collect();
			AudioUtility.CreateAudioSyncUpdate("time_scrub", 0);
		}
	}
}
