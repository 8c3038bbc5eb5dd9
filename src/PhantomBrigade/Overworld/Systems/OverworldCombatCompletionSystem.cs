/*
 * Turns a resolved combat into a request for outcome processing, once the game controller reaches
 * its overworld state. Initialize must run before Execute, because it fills in the context fields
 * that Execute reads.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Overworld.Components;

using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCombatCompletionSystem : IExecuteSystem, IInitializeSystem
    {
        private OverworldContext overworld;
        private PersistentContext persistent;
        
        public void Initialize()
        {
            var contexts = Contexts.sharedInstance;

            overworld = contexts.overworld;
            persistent = contexts.persistent;
        }

        public void Execute()
        {
            // Until the controller state reads overworld, the resolved record is kept, so it is
            // handled on the first frame after the switch.
            if (!persistent.hasCombatResolved || Contexts.sharedInstance.game.gameControllerStateCurrent.s != "overworld")
            {
                return;
            }

            var outcomeType = persistent.combatResolved.playerOutcome;
            var early = persistent.combatResolved.early;
            // The record is removed before the replace, so each result is handed on only once.
            persistent.RemoveCombatResolved();
            persistent.ReplaceCombatOutcomeProcessing(outcomeType, early);
        }
    }
}
