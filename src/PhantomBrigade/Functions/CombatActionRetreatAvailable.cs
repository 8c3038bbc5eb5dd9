using PhantomBrigade.Combat;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Rejects the action while the current scenario step offers no retreat, as the retreat
    /// validation event does. The unit does not change the answer.
    /// </summary>
    [Serializable]
    public class CombatActionRetreatAvailable : ICombatActionValidationFunction
    {
        public bool IsValid(CombatEntity unitCombat)
        {
            return CombatActionValidationEvent.IsRetreatAvailable(unitCombat);
        }
    }
}
