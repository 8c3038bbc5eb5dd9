using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Overworld actions whose end clears the completion of the event, on the action's owner or
    /// on its target, so the event can come up again.
    /// </summary>
    public class DataBlockOverworldEventActions
    {
        public HashSet<string> resetCompletionOnOwner;
        public HashSet<string> resetCompletionOnTarget;
    }
}
