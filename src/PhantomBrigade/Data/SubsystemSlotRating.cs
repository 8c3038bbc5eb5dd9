using System;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A flags enum of powers of two, so ratings combine: Common | Rare is 5, and None is 0.
    /// </summary>
    [Flags]
    public enum SubsystemSlotRating
    {
        None = 0,
        Common = 1,
        Uncommon = 2,
        Rare = 4,
    }
}
