using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    /// <summary>
    /// A SortedDictionary iterates in key order and holds each key once.
    /// </summary>
    [Persistent]
    public sealed class EventMemory : IComponent
    {
        // global memory related to overworld events
        public SortedDictionary<string, float> s;
    }
}
