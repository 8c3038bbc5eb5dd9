using PhantomBrigade.Debugging;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Picks the side for a lateral offset: left, right or interleaved.
    /// </summary>
    public enum LateralOffsetMode
    {
        Left,
        Right,
        Interleaved,
    }
}
