/*
 * Declares Entitas components for entity state: a destroyed flag, a hidden flag, an asset string,
 * position, previous position, rotation, facing, scale and a Unity Transform reference. The
 * attributes put each component into contexts, and Event attributes generate listeners that fire
 * when the component is added: any listener for the asset, the entity itself for the others.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Unity.Mathematics;
using UnityEngine;
using EventType = Entitas.CodeGeneration.Attributes.EventType;

namespace PhantomBrigade.Components
{
    /// <summary>
    /// The DestroyEntity cleanup mode makes the generated cleanup step destroy every entity
    /// carrying this flag, not just remove the flag.
    /// </summary>
    [AIAttribute, CleanupAttribute(CleanupMode.DestroyEntity), GameAttribute, PersistentAttribute, CombatAttribute, OverworldAttribute, ActionAttribute, OverworldActionAttribute, EquipmentAttribute]
    public sealed class DestroyedComponent : IComponent { }

    [AIAttribute, GameAttribute, InputAttribute, CombatAttribute, OverworldAttribute, PersistentAttribute]
    public sealed class HiddenComponent : IComponent { }

    [AIAttribute, GameAttribute, EventAttribute(EventTarget.Any, EventType.Added, 0), OverworldAttribute, CombatAttribute, PersistentAttribute]
    public sealed class AssetComponent : IComponent
    {
        public string s;
    }

    [OverworldAttribute, CombatAttribute, EventAttribute(EventTarget.Self, EventType.Added, 0), GameAttribute]
    public sealed class PositionComponent : IComponent
    {
        public Vector3 v;
    }

    /// <summary>
    /// Exists only in the combat context, unlike the current position.
    /// </summary>
    [CombatAttribute]
    public sealed class PreviousPositionComponent : IComponent
    {
        public Vector3 v;
    }

    [EventAttribute(EventTarget.Self, EventType.Added, 0), CombatAttribute, OverworldAttribute, GameAttribute]
    public sealed class RotationComponent : IComponent
    {
        public Quaternion q;
    }

    [CombatAttribute, OverworldAttribute, GameAttribute, EventAttribute(EventTarget.Self, EventType.Added, 0)]
    public sealed class FacingComponent : IComponent
    {
        public Vector3 v;
    }

    [GameAttribute, EventAttribute(EventTarget.Self, EventType.Added, 0), OverworldAttribute, CombatAttribute]
    public sealed class ScaleComponent : IComponent
    {
        public Vector3 v;
    }

    /// <summary>
    /// Holds a scene object reference rather than a value and has no Event attribute.
    /// </summary>
    [OverworldAttribute, CombatAttribute, GameAttribute]
    public sealed class TransformLink : IComponent
    {
        public Transform t;
    }
}
