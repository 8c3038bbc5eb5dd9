/*
 * Target choice for a director function: itself, filtered units, or filtered units in its parent,
 * with explicit values 0 to 2.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum DirectorTargetedFunctionContext
    {
        Self = 0,
        FilteredUnits = 1,
        FilteredUnitsInParent = 2,
    }
}
