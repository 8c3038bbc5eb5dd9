/*
 * Callback taking a boolean for whether the object is visible.
 */
namespace PhantomBrigade.Linking
{
    public interface IVisibilityLink
    {
        void OnVisibility(bool visible);
    }
}
