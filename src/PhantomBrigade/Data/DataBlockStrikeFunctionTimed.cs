using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Functions a combat strike runs at a point of its duration (normalized, 0 to 1), repeated
    /// when repeat is set.
    /// </summary>
    public class DataBlockStrikeFunctionTimed
    {
        public float timeNormalized;
        public DataBlockActionFunctionRepeat repeat;
        public List<ICombatFunction> functions;

        public void Run (CombatStrikeHelper.StrikeJob job)
        {
            if (functions == null)
                return;
            foreach (var function in functions)
                function?.Run ();
        }
    }
}
