/*
 * Shows a status panel on the overworld while a combat-readiness warning is pending.
 * OnCombatReadyChanged and OnReset store the inverse of the ready flag and call RefreshWarnings.
 * RefreshWarnings either activates only holderCombatReady among the holders and enters the view,
 * or deactivates every holder and exits.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade;

public class CIViewOverworldStatus : CIView
{
    public static CIViewOverworldStatus ins;

    public List<GameObject> holders;

    [Header("Assemblies")]
    public GameObject holderCombatReady;

    /// <summary>
    /// Holds the inverse of the last combat-ready value passed in; ResetWarnings clears it.
    /// </summary>
    private bool warningCombatReady;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void TryEntry()
    {
        base.TryEntry();
    }

    public void ResetWarnings()
    {
        warningCombatReady = false;
        // Exits directly, leaving the holders' active states as they were.
        TryExit();
    }

    // 状态栏的刷新现在在这里
    public void RefreshWarnings()
    {
        // Outside the overworld state, or during a simulation lock, the view exits but keeps the
        // flag, so a later refresh can show it again.
        if (!IDUtility.IsGameState("overworld") || Contexts.sharedInstance.overworld.hasSimulationLockCountdown)
        {
            if (entered)
                TryExit();
            return;
        }

        if (warningCombatReady)
        {
            GameObject holder = holderCombatReady;

            for (int k = 0; k < holders.Count; k++)
            {
                GameObject holderCurrent = holders[k];
                // Exactly the combat-ready holder ends up active; SetActive is called only where
                // the state differs.
                bool holderValid = holderCurrent == holder;
                if (holderCurrent.activeSelf != holderValid)
                    holderCurrent.SetActive(holderValid);
            }

            TryEntry();
        }
        else
        {
            for (int k = 0; k < holders.Count; k++)
            {
                GameObject holderCurrent = holders[k];
                if (holderCurrent.activeSelf)
                    holderCurrent.SetActive(false);
            }

            TryExit();
        }
    }

    public void OnCombatReadyChanged(bool combatReady)
    {
        warningCombatReady = !combatReady;
        RefreshWarnings();
    }

    public void OnReset(bool combatReady)
    {
        warningCombatReady = !combatReady;
        RefreshWarnings();
    }
}
