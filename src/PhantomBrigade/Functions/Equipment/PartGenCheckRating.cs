using System;
using System.Collections.Generic;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions.Equipment
{
    /// <summary>
    /// Passes when the rating the part is generated at lies from min to max (both included); a
    /// max left out sets no upper bound.
    /// </summary>
    [Serializable]
    public class PartGenCheckRating : IPartGenCheck
    {
        public int min;
        public int max = int.MaxValue;

        public bool IsPassed(DataContainerPartPreset preset, Dictionary<string, GeneratedHardpoint> layout, int rating)
        {
            return rating >= min && rating <= max;
        }
    }
}
