/*
 * Enums that pick which host holds an overworld memory value, whether it is stored as an int or a
 * float, and which comparison, if any, is applied to it.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum OverworldMemoryHost
    {
        World,
        Province,
        Unit,
        Pilot,
    }

    public enum OverworldMemoryType
    {
        Int,
        Float,
    }

    public enum MemoryValueCheckMode
    {
        NoValueCheck,
        Less,
        LessEqual,
        Equal,
        GreaterEqual,
        Greater,
    }
}
