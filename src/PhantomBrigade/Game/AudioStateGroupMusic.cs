/*
 * Holds string constants for the music audio state group.
 */
namespace PhantomBrigade.Game
{
    public static class AudioStateGroupMusic
    {
        public const string CombatDynamic = "music_cinematic_state";

        public const string General = "general";
    }
}
