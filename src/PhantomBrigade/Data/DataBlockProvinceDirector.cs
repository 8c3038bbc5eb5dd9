/*
 * Enums for who occupies a province and for livery offset sets, where each set's value repeats the
 * three digits in its name, such as 213.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum OverworldOccupationContext
    {
        Unoccupied,
        Occupied,
        OnlyAllies,
        OnlyEnemies
    }

    public enum SubsystemLiveryOffsets
    {
        Default = 0,
        Set123 = 123,
        Set132 = 132,
        Set213 = 213,
        Set231 = 231,
        Set312 = 312,
        Set321 = 321,
    }
}
