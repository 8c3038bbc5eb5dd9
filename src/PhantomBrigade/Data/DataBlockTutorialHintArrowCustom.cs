using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A second arrow on a tutorial hint, offset in pixels from the default arrow.
    /// </summary>
    public class DataBlockTutorialHintArrowCustom
    {
        public Vector2 offset;
    }
}
