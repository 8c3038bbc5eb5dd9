/*
 * Declares a single parameterless callback for implementers to handle destruction.
 */
namespace PhantomBrigade.Linking
{
    public interface IOnDestroyLink
    {
        void OnDestroyLink();
    }
}
