using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Faction filter for units: any, allies only or hostiles only.
    /// </summary>
    public enum UnitFactionFilter
    {
        Any,
        Allies,
        Hostiles,
    }
}
