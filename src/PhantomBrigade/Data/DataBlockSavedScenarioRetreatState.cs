using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Retreat progress saved by key rather than by object reference, so it survives a reload. A
    /// null block means the values are absent.
    /// </summary>
    [Serializable]
    public class DataBlockSavedScenarioRetreatState
    {
        // Intended location of isolated extraction and its linked victory/failure rules
        public string locationKey;

        // Whether scenario can be finished by reaching extraction point or by having player units destroyed
        public PhantomBrigade.Game.CombatOutcome outcome;

        // Step with turn count rule that was linked on evaluation but with a delayed effect
        public string linkedStepKey;
        
        // Temporarily set turn check used for evaluation
        public DataBlockScenarioSubcheckTurn linkedStepTurnCheck;
    }
}
