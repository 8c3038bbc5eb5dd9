/*
 * Persistent-context component keeping two string-to-float dictionaries side by side,
 * totalsBaseline and totals.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class StatCacheUnit : IComponent
    {
        public Dictionary<string, float> totalsBaseline;
        public Dictionary<string, float> totals;
    }
}
