using System;

namespace CustomRendering
{
    /// <summary>
    /// Two half-precision vectors side by side, for instance properties that need eight values.
    /// </summary>
    [Serializable]
    public struct HalfVector8
    {
        public HalfVector4 a;
        public HalfVector4 b;

        public HalfVector8(HalfVector4 a, HalfVector4 b)
        {
            this.a = a;
            this.b = b;
        }
    }
}
