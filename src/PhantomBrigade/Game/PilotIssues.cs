/*
 * Persistent-context component pairing an int severity with a duplicate-free set of string keys.
 */
using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class PilotIssues : IComponent
    {
        public int severity;
        public HashSet<string> keys;
    }
}
