/*
 * Declares Entitas components for action entities, some also used on combat entities: an owning
 * combat ID, start time and duration values, and marker flags for an action's lifecycle stages and
 * for which start, end and dispose hooks it carries.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Action.Components
{
    /// <summary>
    /// EntityIndex on combatID has the Entitas generator build an index, so actions can be looked
    /// up by the combat entity that owns them.
    /// </summary>
    [Action] public sealed class ActionOwner : IComponent {[EntityIndex] public int combatID; }
    [Combat, Action] public sealed class StartTime : IComponent { public float f; }
    [Combat, Action] public sealed class Duration : IComponent { public float f; }
    [Action, FlagPrefix("")] public sealed class CompletedAction : IComponent { }
    [Action] public sealed class Started : IComponent {}
    [Action] public sealed class Ended : IComponent {}
    [Action] public sealed class TargetWarningUsed : IComponent {}
    [Action, FlagPrefix("has")] public sealed class VisualsOnStart : IComponent {}
    [Action, FlagPrefix("has")] public sealed class EventsOnStart : IComponent {}
    [Action, FlagPrefix("has")] public sealed class EventsOnEnd : IComponent {}
    [Action, FlagPrefix("has")] public sealed class EventsOnDispose : IComponent {}
}
