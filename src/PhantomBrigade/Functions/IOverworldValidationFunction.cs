using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Returns false when the persistent entity (a base, site or province) does not pass the check.
    /// </summary>
    [TypeHinted]
    public interface IOverworldValidationFunction
    {
        bool IsValid(PersistentEntity entityPersistent);
    }
}
