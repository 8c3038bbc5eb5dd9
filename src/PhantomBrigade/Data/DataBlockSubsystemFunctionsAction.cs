using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Functions a subsystem runs on an event named by context of one of the listed actions, when the unit passes the checks.
    /// </summary>
    public class DataBlockSubsystemFunctionsAction
    {
        public string context;
        public List<string> actionKeys;
        public List<ICombatUnitValidationFunction> checks;
        public List<ISubsystemFunctionAction> functions;
    }
}
