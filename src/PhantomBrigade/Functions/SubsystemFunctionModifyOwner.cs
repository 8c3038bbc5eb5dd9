using System;
using System.Collections.Generic;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function that passes on to the unit owning the subsystem: the combat functions
    /// listed are the ones applied to that unit.
    /// </summary>
    [Serializable]
    public class SubsystemFunctionModifyOwner : ISubsystemFunctionGeneral, ISubsystemFunctionTargeted, ISubsystemFunctionAction
    {
        public List<ICombatFunctionTargeted> functions = new List<ICombatFunctionTargeted>();
    }
}
