/*
 * Plain data holders with no behavior: a list of untargeted functions, a list of targeted function
 * lists each tagged with a unit key, and three flags that all default to false.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockUnitChildFunctions
    {
        public List<ICombatFunctionTargeted> functions = new List<ICombatFunctionTargeted>();

        public string unitKey = string.Empty;
    }

    public class DataBlockUnitDirectorBooting
    {
        public List<ICombatFunction> functions = new List<ICombatFunction>();

        public List<DataBlockUnitChildFunctions> functionsPerChild = new List<DataBlockUnitChildFunctions>();

        public bool evaluateFacing = false;

        public bool evaluateNavigation = false;

        public bool evaluateNodes = false;
    }
}
