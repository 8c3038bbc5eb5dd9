using UnityEngine;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Compares entity counters frame to frame and pauses the editor when one jumps by more than
    /// maxDelta, to catch the first frame where they drift apart.
    /// </summary>
    public class CombatDiagnosticsSystem : IExecuteSystem
    {
        private CombatContext combat;

        // live values for debugging counts
        int lastEntityCount;
        int lastContextCount;
        int lastRetainedCount;

        #pragma warning disable 0414 // would appear to be assigned but never used
        // set low now to find first case of counters running out of alignment
        int maxDelta = 100;

        public CombatDiagnosticsSystem(Contexts contexts)
        {
            combat = contexts.combat;
        }

        public void Execute()
        {
            int currentCount = combat.GetEntities().Length;
            int currentContextCount = combat.count;
            int currentRetainedCount = combat.retainedEntitiesCount;

            // test for previous count being out of line with current count
            if (currentCount - lastEntityCount > maxDelta)
            {
                Debug.Log(string.Format("currentCount {0} : lastEntityCount {1}", currentCount, lastEntityCount));
                Debug.Break();
            }
            if (currentRetainedCount - lastRetainedCount > maxDelta)
            {
                Debug.Log(string.Format("currentRetainedCount {0} : lastRetainedCount {1}", currentRetainedCount, lastRetainedCount));
                Debug.Break();
            }
            // Reversed order from the two checks above: this one fires when the context count
            // drops sharply, not when it grows.
            if (lastContextCount - currentContextCount > maxDelta)
            {
                Debug.Log(string.Format("currentContextCount {0} : lastContextCount {1}", currentContextCount, lastContextCount));
                Debug.Break();
            }

            // set up for next counter test
            lastRetainedCount = currentRetainedCount;
            lastContextCount = currentContextCount;
            lastEntityCount = currentCount;
        }
    }
}
