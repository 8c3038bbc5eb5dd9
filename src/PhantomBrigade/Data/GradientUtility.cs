using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Copies of gradients, so a changed copy leaves the shared original alone.
    /// </summary>
    public static class GradientUtility
    {
        public static Gradient GetCopy(Gradient source)
        {
            if (source == null)
                return null;
            var copy = new Gradient();
            copy.colorKeys = source.colorKeys;
            copy.alphaKeys = source.alphaKeys;
            copy.mode = source.mode;
            return copy;
        }

        /// <summary>
        /// A copy whose colour keys take the given colour: multiplied into each key's colour
        /// (a tint that keeps the gradient's shading) or replacing it. Alpha keys are kept.
        /// </summary>
        public static Gradient GetCopyWithColor(Gradient source, Color color, bool multiply)
        {
            Gradient copy = GetCopy(source);
            if (copy == null)
                return null;

            GradientColorKey[] keys = copy.colorKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                Color keyColor = multiply ? keys[i].color * color : color;
                keyColor.a = 1f;
                keys[i].color = keyColor;
            }
            copy.colorKeys = keys;
            return copy;
        }
    }
}
