/*
 * Equipment-context component holding a single bool, dismantle, per entity.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class SalvageSelection : IComponent
    {
        public bool dismantle;
    }
}
