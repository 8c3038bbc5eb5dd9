using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Heat sources from data: a fixed constant or a constant rate.
    /// </summary>
    public enum HeatType
    {
        DataConstant,
        DataConstantRate,
    }
}
