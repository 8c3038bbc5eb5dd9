/*
 * Type-hinted combat function run with a position and a direction vector.
 */
using Content.Code.Utility;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    public interface ICombatFunctionSpatial
    {
        void Run(Vector3 position, Vector3 direction);
    }
}
