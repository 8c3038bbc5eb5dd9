using UnityEngine;
using System.IO;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Kinds of action painting, from waits and paths to melee, dash, targeting and timing
    /// variants.
    /// </summary>
    public enum PaintingType
    {
        Wait,
        Path,
        Melee,
        Dash,
        Targeting,
        TargetingDirectional,
        Timing,
        DualTiming,
    }
}
