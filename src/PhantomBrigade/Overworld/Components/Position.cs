/*
 * Declares the Vector3 position component of the OverworldAction context.
 */
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Overworld.Components
{
    [OverworldAction]
    public sealed class Position : IComponent
    {
        public Vector3 v;
    }
}
