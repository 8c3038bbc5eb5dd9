/*
 * Type-hinted predicate returning whether a combat entity is valid.
 */
using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    public interface ICombatActionValidationFunction
    {
        bool IsValid(CombatEntity unitCombat);
    }
}
