using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Applies memory changes to the player base: the flags and counters of the campaign that base
    /// parts, scenario exits and tutorial pages set (features unlocked, progress made).
    /// </summary>
    [Serializable]
    public class ModifyBaseMemory : IOverworldFunction
    {
        public List<DataBlockMemoryChangeFloat> changes = new List<DataBlockMemoryChangeFloat>();

        public void Run()
        {
            OverworldUtility.ApplyEventMemoryChangeFloat(IDUtility.playerBasePersistent, changes);
        }
    }
}
