namespace ColorPlus
{
    /// <summary>
    /// A colour in CIE L*a*b* space (D65 white): l is lightness 0..100, a runs green to red, b
    /// blue to yellow. Straight lines in this space look like even steps to the eye.
    /// </summary>
    public struct ColorLab
    {
        public float l;
        public float a;
        public float b;
        public float alpha;

        public ColorLab(float l, float a, float b, float alpha)
        {
            this.l = l;
            this.a = a;
            this.b = b;
            this.alpha = alpha;
        }
    }
}
