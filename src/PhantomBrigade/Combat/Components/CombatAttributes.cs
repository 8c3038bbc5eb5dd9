/*
 * Declares the Entitas components of the combat context. Components marked Unique are meant to
 * have a single holder, which Entitas code generation exposes through context-level accessors.
 * These cover the finish request, the selected and targeted unit IDs, and the scenario state:
 * flags, step names, step start times, and state dictionaries kept in current and last pairs. The
 * two components without Unique are plain per-entity flags.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    [Combat, Unique] public sealed class CombatFinishRequest : IComponent { }
    /// <summary>
    /// Defaults to IDUtility.invalidID, so a newly added component points at no unit until its id
    /// is assigned.
    /// </summary>
    [Combat, Unique] public sealed class UnitSelected : IComponent { public int id = IDUtility.invalidID; }
    [Combat, Unique] public sealed class UnitTargeted : IComponent { public int id = IDUtility.invalidID; }

    [Combat] public sealed class OwnerAllied : IComponent { }
    [Combat] public sealed class UnitTargetCandidate : IComponent { }

    [Combat, Unique] public sealed class ScenarioActivated : IComponent { }
    [Combat, Unique] public sealed class ScenarioTransitionRefresh : IComponent { }
    [Combat, Unique] public sealed class ScenarioStateRefresh : IComponent { public int contexts; }
    [Combat, Unique] public sealed class ScenarioTransitionCleared : IComponent { public string s; }
    [Combat, Unique] public sealed class ScenarioStepCurrent : IComponent { public string s; }
    /// <summary>
    /// A plain class rather than a component; instances are stored as the values of
    /// ScenarioStepsStartInfo.lookup, keyed by string.
    /// </summary>
    public class ScenarioStepStartInfo {
        public float startTime;
        public float startRealtime;
        public int startTurn;

        /// <summary>
        /// The parameterless constructor leaves startTime, startRealtime and startTurn at zero.
        /// </summary>
        public ScenarioStepStartInfo() {}
        public ScenarioStepStartInfo(float startTime, float startRealtime, int startTurn) {
            this.startTime = startTime;
            this.startRealtime = startRealtime;
            this.startTurn = startTurn;
        }
    }
    [Combat, Unique] public sealed class ScenarioStepsStartInfo : IComponent {
        public System.Collections.Generic.Dictionary<string, ScenarioStepStartInfo> lookup;
    }
    /// <summary>
    /// A SortedDictionary enumerates entries in key order, whereas the Dictionary-based scope
    /// components below have no defined order.
    /// </summary>
    [Combat, Unique] public sealed class ScenarioStateValues : IComponent { public System.Collections.Generic.SortedDictionary<string, bool> s; }
    [Combat, Unique] public sealed class ScenarioStateValuesLast : IComponent { public System.Collections.Generic.SortedDictionary<string, bool> s; }
    [Combat, Unique] public sealed class ScenarioStateScope : IComponent { public System.Collections.Generic.Dictionary<string, ScenarioStateScopeMetadata> s; }
    [Combat, Unique] public sealed class ScenarioStateScopeLast : IComponent { public System.Collections.Generic.Dictionary<string, ScenarioStateScopeMetadata> s; }
    [Combat, Unique] public sealed class ScenarioStateTriggerCounts : IComponent { public System.Collections.Generic.SortedDictionary<string, int> s; }
    [Combat, Unique] public sealed class ScenarioStateLocations : IComponent { public System.Collections.Generic.SortedDictionary<string, string> s; }
}
