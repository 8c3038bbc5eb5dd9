/*
 * Callback taking a boolean for whether the object is hovered.
 */
namespace PhantomBrigade.Linking
{
    public interface IHoverLink
    {
        void OnHover(bool hovered);
    }
}
