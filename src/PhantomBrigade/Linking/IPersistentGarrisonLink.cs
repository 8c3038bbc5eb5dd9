/*
 * Callback taking a boolean for whether a garrison is present.
 */
namespace PhantomBrigade.Linking
{
    public interface IPersistentGarrisonLink
    {
        void OnGarrisonChange(bool garrisonPresent);
    }
}
