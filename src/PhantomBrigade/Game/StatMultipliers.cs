/*
 * Persistent-context component mapping string keys to float multipliers.
 */
using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class StatMultipliers : IComponent
    {
        public Dictionary<string, float> multipliers;
    }
}
