using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// What happens at one stage of an overworld action: memory changes, then functions run on the
    /// action.
    /// </summary>
    public class DataBlockOverworldActionChange
    {
        public List<DataBlockMemoryChangeGroupAction> memoryChanges;
        public List<IOverworldActionFunction> functions;
    }
}
