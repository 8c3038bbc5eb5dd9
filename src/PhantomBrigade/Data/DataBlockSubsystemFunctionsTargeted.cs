using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Functions a subsystem runs on a targeted part event named by context, when the unit passes the checks.
    /// </summary>
    public class DataBlockSubsystemFunctionsTargeted
    {
        public string context;
        public List<ICombatUnitValidationFunction> checks;
        public List<ISubsystemFunctionTargeted> functions;
    }
}
