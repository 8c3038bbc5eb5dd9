using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Combat functions a tutorial page runs; they only apply during combat.
    /// </summary>
    public class DataBlockViewTutorialEffectsCombat
    {
        public List<ICombatFunction> functions;
    }
}
