/*
 * Persistent-context component pairing an int severity with a set of string keys.
 */
using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class UnitIssues : IComponent
    {
        public int severity;
        public HashSet<string> keys;
    }
}
