/*
 * Callback taking a boolean for whether the object is selected.
 */
namespace PhantomBrigade.Linking
{
    public interface ISelectionLink
    {
        void OnSelection(bool selected);
    }
}
