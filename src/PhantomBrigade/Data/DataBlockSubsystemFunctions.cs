using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The functions of a subsystem, by the kind of part event that runs them.
    /// </summary>
    public class DataBlockSubsystemFunctions
    {
        public List<DataBlockSubsystemFunctionsGeneral> general;
        public List<DataBlockSubsystemFunctionsTargeted> targeted;
        public List<DataBlockSubsystemFunctionsAction> action;
    }
}
