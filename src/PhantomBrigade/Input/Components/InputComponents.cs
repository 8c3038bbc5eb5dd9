/*
 * Declares unique components on the input context that hold combat planning UI state: the selected
 * action, equipment and target, painted path, wait and timing values, cursor and selector
 * positions, and command flags. Because each is unique, it exists at most once and is read through
 * context properties such as input.combatUIMode. Components marked Cleanup(RemoveEntity) have
 * their entity removed by generated cleanup systems, so they act as short-lived signals, not
 * lasting state.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Entitas.VisualDebugging.Unity;
using System.Collections.Generic;
using System.Linq;
using Area;
using UnityEngine;

namespace PhantomBrigade.Input.Components
{
    [Input, Unique] public sealed class TargetPosition : IComponent { public Vector3 v; }
    [Input, Unique] public sealed class PaintedDuration : IComponent { public float f; }
    [Input, Unique] public sealed class SelectedAction : IComponent { public string lookupKey; }
    [Input, Unique] public sealed class ActionValidated : IComponent { }
    /// <summary>
    /// ID fields default to IDUtility.invalidID, so a component added without an explicit value
    /// refers to no entity.
    /// </summary>
    [Input, Unique] public sealed class TargetPart : IComponent { public int id = IDUtility.invalidID; }
    [Input, Unique] public sealed class EquipmentSelection : IComponent { public int id = IDUtility.invalidID; }
    /// <summary>
    /// Carries both a unit ID and a position, and like the action command flags below it is removed
    /// by the generated cleanup step.
    /// </summary>
    [Input, Unique, Cleanup(CleanupMode.RemoveEntity)] public sealed class UnitToSensorProximity : IComponent { public int id = IDUtility.invalidID; public Vector3 v = Vector3.zero; }
    [Input, Unique] public sealed class TimelineFocused : IComponent { }
    [Input, Unique] public sealed class UnitToFollow : IComponent { public int id = IDUtility.invalidID; }
    [Input, Unique, Cleanup(CleanupMode.RemoveEntity)] public sealed class ActionSelect : IComponent { }
    [Input, Unique, Cleanup(CleanupMode.RemoveEntity)] public sealed class ActionCancel : IComponent { }
    [Input, Unique, Cleanup(CleanupMode.RemoveEntity)] public sealed class ActionCameraMove : IComponent { }
    /// <summary>
    /// ShowProjections raises generated Any-target events both when it is added and when it is
    /// removed, so listeners can react to it turning on and off.
    /// </summary>
    [Input, Unique, FlagPrefix(""), Event(EventTarget.Any), Event(EventTarget.Any, Entitas.CodeGeneration.Attributes.EventType.Removed)] public sealed class ShowProjections : IComponent { }
    [Input, Unique, FlagPrefix("")] public sealed class ShowPaths : IComponent { }
    [Input, Unique, Cleanup(CleanupMode.RemoveEntity)] public sealed class ActionConfirm : IComponent { }
    [Input, Unique] public sealed class PathPaintOrigin : IComponent { public Vector3 v; }
    [Input, Unique] public sealed class PathPaintTarget : IComponent { public Vector3 v; }
    [Input, Unique] public sealed class TargetPaintPoint : IComponent { public Vector3 v; }
    [Input, Unique] public sealed class ModifierUsed : IComponent { }
    [Input, Unique] public sealed class SelectorSize : IComponent { public Vector3 v; }
    [Input, Unique] public sealed class SelectorLocation : IComponent { public Vector3 v; }
    [Input, Unique] public sealed class SelectedDirectionInterpolant : IComponent { public float f; }
    [Input, Unique] public sealed class CurrentDirectionInterpolant : IComponent { public float f; }
    [Input, Unique] public sealed class PaintedStartTime : IComponent { public float f; }
    /// <summary>
    /// InputUILinkPathPainting adds this with null lists and zero length as a placeholder while a
    /// path search runs, then replaces it with points, per-point directions, nav links and the
    /// summed length when the search finishes. DontDrawComponent keeps it out of the Entitas visual
    /// debugger.
    /// </summary>
    [Input, Unique, Event(EventTarget.Any), DontDrawComponent] public sealed class PaintedPath : IComponent { public List<Vector3> points; public List<Vector3> directions; public List<AreaNavLink> links; public AnimationCurve timeRemapCurve; public float length; }
    [Input, Unique] public sealed class PaintedDataMelee : IComponent { public bool isOffsetRight; public string shockwaveKey; public bool partUsed; }
    [Input, Unique] public sealed class PaintedDataDash : IComponent { public float durationDashOut; public float durationDashAlign; }
    /// <summary>
    /// Every replacement of the mode triggers InputUILinkModeSync, which updates the combat views
    /// for the new mode.
    /// </summary>
    [Input, Unique] public sealed class CombatUIMode : IComponent { public CombatUIModes e; }
    [Input, Unique] public sealed class TimeWithoutInput : IComponent { public float f; }
}
