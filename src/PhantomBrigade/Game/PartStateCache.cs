/*
 * Component in both the Equipment and Persistent contexts that maps each string key in
 * statePerSocket to a float.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Equipment]
    [Persistent]
    public sealed class PartStateCache : IComponent
    {
        public Dictionary<string, float> statePerSocket;
    }
}
