/*
 * Callback taking a boolean for the player-known state.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldPlayerKnownLink
    {
        void OnPlayerKnown(bool known);
    }
}
