using Entitas;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How a unit director runs its children: all, first valid, until blocked, one random, or one
    /// random valid.
    /// </summary>
    public enum UnitDirectorChildMode
    {
        ExecuteAll,
        ExecuteFirstValid,
        ExecuteUntilBlocked,
        ExecuteOneRandom,
        ExecuteOneRandomValid
    }
}
