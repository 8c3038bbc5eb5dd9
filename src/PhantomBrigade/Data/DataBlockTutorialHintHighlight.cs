using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A highlight around a tutorial hint frame; the offsets grow it outward, in pixels: x left,
    /// y top, z right, w bottom.
    /// </summary>
    public class DataBlockTutorialHintHighlight
    {
        public Vector4 offsets;
    }
}
