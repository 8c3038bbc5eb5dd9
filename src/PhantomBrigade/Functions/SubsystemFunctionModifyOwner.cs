using System;
using System.Collections.Generic;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function that applies its unit functions to the unit owning the subsystem.
    /// </summary>
    [Serializable]
    public class SubsystemFunctionModifyOwner : ISubsystemFunctionGeneral, ISubsystemFunctionTargeted, ISubsystemFunctionAction
    {
        public List<ICombatFunctionTargeted> functions;
    }
}
