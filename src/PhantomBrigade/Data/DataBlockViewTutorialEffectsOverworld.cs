using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Overworld functions a tutorial page runs.
    /// </summary>
    public class DataBlockViewTutorialEffectsOverworld
    {
        public List<IOverworldFunction> functions;
    }
}
