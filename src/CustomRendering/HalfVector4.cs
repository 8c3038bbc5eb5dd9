using System;

namespace CustomRendering
{
    /// <summary>
    /// Four half-precision floats: an instance property packed to half the size of a float4.
    /// </summary>
    [Serializable]
    public struct HalfVector4
    {
        public Half x;
        public Half y;
        public Half z;
        public Half w;

        public HalfVector4(float x, float y, float z, float w)
        {
            this.x = (Half)x;
            this.y = (Half)y;
            this.z = (Half)z;
            this.w = (Half)w;
        }
    }
}
