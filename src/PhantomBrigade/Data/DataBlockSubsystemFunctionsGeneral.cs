using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Functions a subsystem runs on a general part event named by context, when the unit passes the checks.
    /// </summary>
    public class DataBlockSubsystemFunctionsGeneral
    {
        public string context;
        public List<ICombatUnitValidationFunction> checks;
        public List<ISubsystemFunctionGeneral> functions;
    }
}
