// Stand-in for Graphy's number helpers: the two conversions the game calls, done for real.
namespace Tayx.Graphy.Utils.NumString
{
    public static class G_FloatString
    {
        public static float ToFloat(int value) => value;

        // Drops the fraction, as a cast does.
        public static int ToInt(float value) => (int)value;
    }
}
