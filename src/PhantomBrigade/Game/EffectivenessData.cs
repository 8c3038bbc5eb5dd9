using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Game
{
    /// <summary>
    /// Vector4 fields map x, y, z, w to the order in the summaries, e.g. ranges.z is range start.
    /// </summary>
    [Equipment]
    public sealed class EffectivenessData : IComponent
    {
        public float peakValue;
        public float peakDistance;
        /// <summary>
        /// Range minimum, maximum, range start, range end
        /// </summary>
        public Vector4 ranges;
        public float uiMultiplier;

        /// <summary>
        /// Range coverage stats - coverage start, coverage end, peak stat start, peak stat end
        /// </summary>
        public Vector4 coverageStats;
    }
}
