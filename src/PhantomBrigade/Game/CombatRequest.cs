using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    /// <summary>
    /// Unique, so only one request exists at a time. Replacing it overwrites every field, including
    /// modifiersActive.
    /// </summary>
    [Unique]
    [Persistent]
    public sealed class CombatRequest : IComponent
    {
        public bool createCombatSite;              // Whether to create a combat site entity from this request
        public string scenarioKey;
        public int scenarioSeed;
        public string areaOverrideKey;
        public int hostPersistentID;               // PID of the entity that created this request
        public HashSet<string> modifiersActive;
        public bool optional;
    }
}
