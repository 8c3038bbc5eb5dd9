/*
 * Equipment-context component holding a dictionary of float totals keyed by string for an entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class StatCache : IComponent
    {
        public Dictionary<string, float> totals;
    }
}
