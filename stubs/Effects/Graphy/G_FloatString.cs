// Stand-in for Graphy's number-to-string helpers: the one conversion the game calls, done for real.
namespace Tayx.Graphy.Utils.NumString
{
    public static class G_FloatString
    {
        public static float ToFloat(int value) => value;
    }
}
