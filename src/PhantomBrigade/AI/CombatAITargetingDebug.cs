/*
 * Keeps one shared instance, reached through ins, with a private list of TargetingRecord entries
 * pairing an AI unit's combat id with its target, the candidate list, targeting order and scoring
 * profile.
 */
using System.Collections.Generic;

namespace PhantomBrigade.AI
{
    public sealed class CombatAITargetingDebug
    {
        public static CombatAITargetingDebug ins { get; } = new CombatAITargetingDebug();

        public int IterationCounter { get; private set; }

        public class TargetingRecord
        {
            public int aiCombatId;
            public int targetCombatId;
            public int targetingOrder;
            public List<CombatAITargetingUtils.TargetInfo> targetList;
            public CombatAITargetingUtils.TargetingProfile profile;
        }

        private readonly List<TargetingRecord> records = new List<TargetingRecord>();

        public void Clear()
        {
        }

        public void Record(
            int targetingOrder,
            int aiCombatId,
            int tgtCombatId,
            List<CombatAITargetingUtils.TargetInfo> targetList,
            CombatAITargetingUtils.TargetingProfile profile)
        {
        }

        public TargetingRecord GetRecord(int combatId)
        {
            // Returns the first record whose aiCombatId matches, or null when none does.
            return records.Find(r => r.aiCombatId == combatId);
        }
    }
}
