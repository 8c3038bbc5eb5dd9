using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Grants reward groups after a combat with the entity, by outcome (victory or defeat) and by
    /// case (ended early or fought in full). rewards maps reward group keys to repeat counts.
    /// </summary>
    public class DataBlockOverworldEntityRewardTrigger
    {
        public bool outcomeVictory = true;
        public bool outcomeDefeat;
        public bool caseEarly = true;
        public bool caseTotal = true;
        public Dictionary<string, int> rewards;
    }
}
