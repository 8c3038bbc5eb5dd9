/*
 * Duplicate-free set of string tags, declared for both the Persistent and Equipment contexts.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Persistent]
    [Equipment]
    public sealed class TagCache : IComponent
    {
        public HashSet<string> tags;
    }
}
