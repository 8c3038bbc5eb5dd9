using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Returns false when the unit, given by its persistent entity, does not pass the check.
    /// </summary>
    [TypeHinted]
    public interface ICombatUnitValidationFunction
    {
        bool IsValid(PersistentEntity unitPersistent);
    }
}
