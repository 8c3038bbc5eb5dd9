/*
 * Callback taking whether the object is within player interaction range.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldInPlayerInteractionRangeLink
    {
        void OnInPlayerInteractionRange(bool inInteractionRange);
    }
}
