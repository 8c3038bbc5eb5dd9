/*
 * Converts sRGB colours to CIE L*a*b* and back, and blends colours in L*a*b*. ToLab decodes the
 * sRGB curve to linear RGB, maps it to XYZ scaled by the D65 white, and applies the cube-root
 * curve. ToColor runs the same steps in reverse, and LerpInLab interpolates each channel before
 * converting back. Alpha is copied, or blended linearly when two colours are mixed.
 */
using UnityEngine;

namespace ColorPlus
{
    /// <summary>
    /// Conversion between sRGB colours and CIE L*a*b* (D65 white), and blending in L*a*b*.
    /// </summary>
    public static class ColorSpaceUtility
    {
        /// <summary>
        /// The D65 reference white in XYZ; dividing by it maps white to l 100, a 0, b 0.
        /// </summary>
        private const float whiteX = 0.95047f;
        private const float whiteY = 1f;
        private const float whiteZ = 1.08883f;
        /// <summary>
        /// The CIE constants as exact ratios: epsilon (about 0.008856) is where the curve switches
        /// from cube root to a straight line, and kappa (about 903.3) is the slope of that line.
        /// </summary>
        private const float epsilon = 216f / 24389f;
        private const float kappa = 24389f / 27f;

        public static ColorLab ToLab(Color color)
        {
            float r = ToLinear(color.r);
            float g = ToLinear(color.g);
            float b = ToLinear(color.b);

            // The rows of the sRGB to XYZ matrix for D65. The y row is luminance, so white (1, 1,
            // 1) gives y = 1 and l = 116 × 1 − 16 = 100.
            float x = (0.4124564f * r + 0.3575761f * g + 0.1804375f * b) / whiteX;
            float y = (0.2126729f * r + 0.7151522f * g + 0.0721750f * b) / whiteY;
            float z = (0.0193339f * r + 0.1191920f * g + 0.9503041f * b) / whiteZ;

            float fx = LabF(x);
            float fy = LabF(y);
            float fz = LabF(z);
            return new ColorLab(116f * fy - 16f, 500f * (fx - fy), 200f * (fy - fz), color.a);
        }

        /// <summary>
        /// Channels that fall outside the sRGB range are clamped.
        /// </summary>
        public static Color ToColor(ColorLab lab)
        {
            float fy = (lab.l + 16f) / 116f;
            float fx = fy + lab.a / 500f;
            float fz = fy - lab.b / 200f;

            float x = LabFInverse(fx) * whiteX;
            float y = LabFInverse(fy) * whiteY;
            float z = LabFInverse(fz) * whiteZ;

            // The inverse of the matrix in ToLab. Lab values outside the sRGB gamut give channels
            // below 0 or above 1 here, and ToGamma clamps them.
            float r = 3.2404542f * x - 1.5371385f * y - 0.4985314f * z;
            float g = -0.9692660f * x + 1.8760108f * y + 0.0415560f * z;
            float b = 0.0556434f * x - 0.2040259f * y + 1.0572252f * z;
            return new Color(ToGamma(r), ToGamma(g), ToGamma(b), lab.alpha);
        }

        /// <summary>
        /// Blends two colours along a straight line in L*a*b*, t clamped to 0..1.
        /// </summary>
        public static Color LerpInLab(ColorLab from, ColorLab to, float t)
        {
            t = Mathf.Clamp01(t);
            var lab = new ColorLab(
                Mathf.Lerp(from.l, to.l, t),
                Mathf.Lerp(from.a, to.a, t),
                Mathf.Lerp(from.b, to.b, t),
                Mathf.Lerp(from.alpha, to.alpha, t));
            return ToColor(lab);
        }

        private static float ToLinear(float channel)
        {
            // The sRGB decode: values up to 0.04045 lie on the straight toe, and 0.5 decodes to
            // about 0.214.
            return channel <= 0.04045f ? channel / 12.92f : Mathf.Pow((channel + 0.055f) / 1.055f, 2.4f);
        }

        private static float ToGamma(float channel)
        {
            channel = Mathf.Clamp01(channel);
            return channel <= 0.0031308f ? channel * 12.92f : 1.055f * Mathf.Pow(channel, 1f / 2.4f) - 0.055f;
        }

        private static float LabF(float t)
        {
            return t > epsilon ? Mathf.Pow(t, 1f / 3f) : (kappa * t + 16f) / 116f;
        }

        private static float LabFInverse(float f)
        {
            float cube = f * f * f;
            // Inverts both branches of LabF: black (l 0) gives f = 16/116, whose cube is below
            // epsilon, so the straight-line branch returns 0.
            return cube > epsilon ? cube : (116f * f - 16f) / kappa;
        }
    }
}
