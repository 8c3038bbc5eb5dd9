/*
 * Callback taking a boolean for the player-recognized state.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldPlayerRecognizedLink
    {
        void OnPlayerRecognized(bool recognized);
    }
}
