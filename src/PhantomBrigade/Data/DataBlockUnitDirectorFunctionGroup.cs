using System.Collections.Generic;

using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// All three members default to null, and a group may carry any subset of them.
    /// </summary>
    public class DataBlockUnitDirectorFunctionGroup
    {
        // Functions assigned to the node that are supposed to have a targeted context
        public DirectorTargetedFunctionContext functionsTargetedContext;

        // Targeted functions assigned via the nodes
        public List<ICombatFunctionTargeted> functionsTargeted;

        // Global functions assigned via the nodes (without prefixed target)
        public List<ICombatFunction> functionsGlobal;
    }
}
