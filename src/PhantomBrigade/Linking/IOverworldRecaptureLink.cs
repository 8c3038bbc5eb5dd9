/*
 * Callback taking whether it is recaptured and a float progress value.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldRecaptureLink
    {
        void OnRecaptureChange(bool isRecaptured, float progress);
    }
}
