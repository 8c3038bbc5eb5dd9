/*
 * Runs a list of unit functions later, possibly several times, each run after its own random
 * delay. Run acts only in the combat game state: zero delays run at once, others become coroutines
 * on the unit's combat view. Every run goes through RunDelayed, which looks the unit up again by
 * persistent ID and skips the list if combat has ended or a cutscene or scenario intro is playing.
 */
using PhantomBrigade.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A key paired with an amount that defaults to 1.
    /// </summary>
    public class DataBlockInflictedStatusBuildup
    {
        public string key;
        public float amount = 1f;
    }

    public class CombatUnitDelayGroup : ICombatFunctionTargeted
    {
        public bool unscaled = false;
        public float delayMin;
        public float delayMax;
        public int repeats = 1;
        public List<ICombatFunctionTargeted> functions;

        public void Run(PersistentEntity unitPersistent)
        {
            if (!IDUtility.IsGameState("combat"))
                return;

            
            int unitPersistentID = unitPersistent.id.id;

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            // A unit without a view object has nowhere to host coroutines, so only its zero-delay
            // repeats run.
            bool unitCombatValid = unitCombat != null && unitCombat.hasCombatView && unitCombat.combatView.view != null;

            // Repeats are clamped to 1..10 and each rolls its own delay, clamped to 0..60 seconds:
            // with repeats 3, delayMin -2 and delayMax 4, a roll of -1 becomes 0 and runs now,
            // while a roll of 3 waits three seconds.
            for (int i = Mathf.Clamp(repeats, 1, 10), n = 0; n < i; n++)
            {
                float delay = UnityEngine.Random.Range(delayMin, delayMax);
                delay = Mathf.Clamp(delay, 0f, 60f);

                if (delay <= 0f)
                    RunDelayed(unitPersistentID);
                else if (unitCombatValid)
                    unitCombat.combatView.view.StartCoroutine(RunDelayedIE(unitPersistentID, delay, unscaled));
            }
        }

        IEnumerator RunDelayedIE(int unitPersistentID, float delay, bool unscaled)
        {
            // Waits one frame before the timed wait; the unscaled path uses real time, so slowed
            // or paused game time does not stretch the delay.
            yield return null;

            if (delay > 0f)
            {
                if (unscaled)
                {
                    WaitForSecondsRealtime delayInstruction = new WaitForSecondsRealtime(delay);
                    yield return delayInstruction;
                }
                else
                {
                    WaitForSeconds delayInstruction = new WaitForSeconds(delay);
                    yield return delayInstruction;
                }
            }

            RunDelayed(unitPersistentID);

            yield break;
        }
        
        void RunDelayed(int unitPersistentID)
        {
            if (!IDUtility.IsGameLoaded() || !IDUtility.IsGameState("combat"))
                return;

            // Do not proceed if cutscene is playing

            GameContext contextGame = Contexts.sharedInstance.game;
            CombatContext contextCombat = Contexts.sharedInstance.combat;
            if (contextGame.isCutsceneInProgress || contextCombat.isScenarioIntroInProgress)
                return;

            PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);
            if (unitPersistent == null)
                return;

            if (functions != null)
            {
                foreach (ICombatFunctionTargeted function in functions)
                {
                    if (function == null)
                        continue;

                    function.Run(unitPersistent);
                }
            }
        }
    }
}
