/*
 * Callback taking a boolean for whether the object is painted.
 */
namespace PhantomBrigade.Linking
{
    public interface IPaintingLink
    {
        void OnPainted(bool painted);
    }
}
