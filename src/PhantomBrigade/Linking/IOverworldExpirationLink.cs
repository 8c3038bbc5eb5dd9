/*
 * Callback taking whether it is expiring and a float progress value.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldExpirationLink
    {
        void OnExpirationChange(bool isExpiring, float progress);
    }
}
