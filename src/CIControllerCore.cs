/*
 * Lets the player toggle the gameplay UI with an input action and pushes the new visibility to the
 * rest of the UI. The pushed state covers line and marker helpers, overlays, camera helpers, the
 * combat and overworld world UI roots, the loader and the combat outline effect. Update only
 * checks the toggle while input is available and a game is loaded.
 */
using UnityEngine;
using Entitas;
using Rewired;
using UnityEngine.Audio;
using UnityEngine.Events;
using Cinemachine;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;

public class CIControllerCore : MonoBehaviour
{ 
    public static CIControllerCore ins;
    
    /// <summary>
    /// Shared static flag flipped by each toggle press and read by UpdateUIVisibility.
    /// </summary>
    public static bool gameplayUIVisible = true;
    
    private void Awake()
    {
        ins = this;
        
        if (Application.isPlaying)
        {
            // At play time the object is detached to become a scene root and is renamed.
            transform.parent = null;
            gameObject.name = "UI_ControllerCore";
        }
    }

    private void UpdateUIVisibility()
    {
        var contextGame = Contexts.sharedInstance.game;
        var contextCombat = Contexts.sharedInstance.combat;
        
        // showNonDebugUI is false only when a cutscene and a scenario intro are both in progress.
        bool showNonDebugUI = !contextGame.isCutsceneInProgress || !contextCombat.isScenarioIntroInProgress;

        bool showUI = gameplayUIVisible && showNonDebugUI;

        bool isOverworld = IDUtility.IsGameState("overworld");
        bool isCombat = IDUtility.IsGameState("combat");
        bool isMenu = IDUtility.IsGameState("mainmenu");
        
        CIHelperVectorLines.SetVisible(showUI);
        CIHelperWorldMarkers.SetMarkersVisible(showUI);
        CIHelperOverlays.SetVisible(showUI);
        GameCameraSystem.SetHelperVisibility(showUI);

        // World UI roots follow the game state and the player flag only, ignoring cutscene state.
        WorldUICombat.SetActive(isCombat && gameplayUIVisible);
        WorldUIOverworld.SetActive(isOverworld && gameplayUIVisible);
        CIViewLoader.SetGameplayUIVisible(!isMenu && gameplayUIVisible);

        // Outline is 1 only when the UI is visible and combat is not simulating; during simulation
        // it is always 0.
        if (IDUtility.IsGameState("combat"))
        {
            if (!contextCombat.Simulating)
                PostprocessingHelper.SetOutlineTarget(gameplayUIVisible ? 1f : 0f, true);
            else
                PostprocessingHelper.SetOutlineTarget(0f, true);
        }    
            
        if (gameplayUIVisible)
        {
            //Trigger update for the mode
            InputContext contextInput = Contexts.sharedInstance.input;
            if (contextInput.hasCombatUIMode)
            {
                //We have to trigger this change, eventually it'll trickle into UI through some states that are tracking that
                contextInput.ReplaceCombatUIMode(contextInput.combatUIMode.e);
            }
        }
    }

    private void Update()
    {
        if (!InputHelper.inputAvailable)
            return;
        
        if (!IDUtility.IsGameLoaded())
            return;
        
        bool toggleUIVisibility = InputHelper.CheckAndConsumeAction(InputAction.UIVisibilityToggle, null, true);
        
        if (toggleUIVisibility)
        {
            gameplayUIVisible = !gameplayUIVisible;
            UpdateUIVisibility();
        }
    }

    /// <summary>
    /// True only when the instance exists and the game is playing.
    /// </summary>
    private static bool IsSafe() {
        return ins != null && Application.isPlaying;
    }
}
