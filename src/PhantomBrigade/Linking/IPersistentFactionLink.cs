/*
 * Callback receiving the new faction as a string.
 */
namespace PhantomBrigade.Linking
{
    public interface IPersistentFactionLink
    {
        void OnFactionChange(string faction);
    }
}
