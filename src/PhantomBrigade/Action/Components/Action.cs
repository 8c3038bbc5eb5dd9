/*
 * Declares the Entitas components of the Action context, which describe an action entity. These
 * cover its timed functions, targeting (points, directions, entities, parts), melee and path
 * movement, reactions, and ownership. Classes with no fields are flags. Classes with fields carry
 * the data that generated entity code reads and replaces. Entitas allows one component of each
 * type per entity, so components of the same shape are declared as separate classes when one
 * entity needs both.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Action.Components {
    /// <summary>
    /// [FlagPrefix("")] removes the default "is" prefix from the generated flag property name.
    /// </summary>
    [Action] [FlagPrefix("")] public sealed class AIAction : IComponent { }
    /// <summary>
    /// Each FunctionTimed in the list groups targeted combat functions under one timeNormalized
    /// value and has its own completed flag.
    /// </summary>
    [Action] public sealed class FunctionsTimed : IComponent {
        public List<FunctionTimed> list;
    }
    /// <summary>
    /// Same shape as FunctionsTimed but a separate type, so an entity can carry both lists at once.
    /// </summary>
    [Action] public sealed class ReactionDependencyFunctions : IComponent {
        public List<FunctionTimed> list;
    }
    [Action] public sealed class StrikeAttached : IComponent { }

    public class FunctionTimed {
        public float timeNormalized;
        public bool completed;
        public List<PhantomBrigade.Functions.ICombatFunctionTargeted> functions;
    }

    [Action] public sealed class AIActionRefID : IComponent { public uint id; }
    [Action] public sealed class SubActionIndex : IComponent { public int i; }
    [Action] public sealed class Locked : IComponent { }
    [Action] public sealed class Disposed : IComponent { }
    [Action] public sealed class ScheduledAttack : IComponent { public int parentActionID; }
    [Action] public sealed class ActivationSound : IComponent { public string s; }
    /// <summary>
    /// The start, end and persistent flags are separate components, so each can be set or cleared
    /// on its own.
    /// </summary>
    [Action] [FlagPrefix("")] public sealed class ScheduledAttackStart : IComponent { }
    [Action] [FlagPrefix("")] public sealed class ScheduledAttackEnd : IComponent { }
    [Action] [FlagPrefix("")] public sealed class ScheduledAttackPersistent : IComponent { }
    [Action] public sealed class ChangeHeat : IComponent { public float heatChange; }
    [Action] public sealed class ActiveEquipmentPart : IComponent { public int equipmentID; }
    [Action] public sealed class FXTarget : IComponent { public string socket; public string hardpoint; }
    [Action] public sealed class RequiredEquipment : IComponent { public List<int> equipmentIDs; }
    
    [Action]
    public sealed class TargetedPointFinal : IComponent {
        public Vector3 v;
        public Vector3 offset;
        /// <summary>
        /// Computed on each read, not stored. For example, v (1,0,2) plus offset (0,1,0) gives
        /// (1,1,2).
        /// </summary>
        public Vector3 VPlusOffset { get { return v + offset; } }
    }

    [Action] public sealed class TargetedPoint : IComponent { public Vector3 v; }

    /// <summary>
    /// A separate type from TargetedPoint, so a second point and its interpolation settings can sit
    /// on the same entity.
    /// </summary>
    [Action] public sealed class TargetedPointSecondary : IComponent {
        public Vector3 v;
        public bool interpolationEased;
        public Functions.TargetedPointInterpolationMode interpolationMode;
        public Vector3 midpointOffsetLocal;
    }

    [Action] public sealed class TargetedPointLocal : IComponent {
        public bool grounded;
        public float groundOffset;
    }
    
    [Action] public sealed class TargetedDirection : IComponent { public Vector3 v; }
    [Action] public sealed class TargetedEntity : IComponent { public int combatID; }
    [Action] public sealed class TargetedEntityLocalOffsets : IComponent { public Vector3 from, to; public bool interpolationEased; public bool interpolationLinear; }
    [Action] public sealed class HitPredictions : IComponent { public List<ActionHitPrediction> hitPredictions; }
    [Action] public sealed class TargetedPart : IComponent { public int equipmentID; }
    [Action] public sealed class TargetedSystem : IComponent { public string hardpoint; }
    [Action] public sealed class OnPrimaryTrack : IComponent { }
    [Action] public sealed class OnSecondaryTrack : IComponent { }
    [Action] public sealed class MovementExtrapolated : IComponent { }
    [Action] public sealed class RetreatAirliftData : IComponent { public float angle; }
    [Action] public sealed class MovementMeleeDirectionInterpolant : IComponent { public float f; }
    [Action] public sealed class MovementMeleeOffsetInterpolant : IComponent { public float f; }
    [Action] public sealed class MovementMeleeAttacker : IComponent { public bool isOffsetRight; public bool isSocketRight; public int animationVariant; public string shockwaveKey; public bool partUsed; }
    [Action] public sealed class MovementMeleeCollision : IComponent { public Vector3 size; public Vector3 offset; }
    /// <summary>
    /// Holds a reference to a Unity Transform. After that object is destroyed, the reference
    /// compares equal to null.
    /// </summary>
    [Action] public sealed class MovementMeleeTransformLink : IComponent { public Transform transform; }
    [Action] public sealed class MovementMeleeTransformPositionLast : IComponent { public Vector3 v; }
    /// <summary>
    /// A HashSet, so each combat id is kept once however many times it is added.
    /// </summary>
    [Action] public sealed class MovementMeleeContacts : IComponent { public HashSet<int> combatIDs; }
    [Action] public sealed class MovementDash : IComponent { public float durationDashOut; public float durationDashAlign; }
    [Action] public sealed class MovementMeleeInvalid : IComponent { }
    /// <summary>
    /// Keeps the raw path points and nav links. MovementPathProcessed holds the per-point lists
    /// derived from them, together with length and wait values.
    /// </summary>
    [Action] public sealed class MovementPath : IComponent { public List<Vector3> points; public List<Area.AreaNavLink> links; }
    /// <summary>
    /// A flag with no data. Adding or removing it is the whole signal.
    /// </summary>
    [Action] public sealed class MovementPathChanged : IComponent { }
    [Action] public sealed class MovementPathProcessed : IComponent { public List<Vector3> points; public List<Vector3> directions; public List<Area.AreaNavLinkType> links; public List<int> ids; public bool start; public bool end; public float length; public float precedingWait; }
    [Action] public sealed class SequenceRestricted : IComponent { string stepName; }
    [Action] public sealed class ExecutionStage : IComponent { public int i; }

    [Action] public sealed class Reaction : IComponent { }
    [Action] public sealed class ReactionDependencyKey : IComponent { public string s; }
    [Action] public sealed class ReactionDependencyData : IComponent { public PhantomBrigade.Data.DataContainerAction data; }
    [Action] public sealed class ReactionDependencyTiming : IComponent { public float delay; public float duration; }
    [Action] public sealed class ReactionDependencyRange : IComponent { public Vector2 v; }
    [Action] public sealed class ReactionChecks : IComponent { public bool lineOfSight; public float angleThreshold; public float rotationSpeed; }
    [Action] public sealed class ReactionRotationTargets : IComponent { public float angleFrom; public float angleTo; }
    [Action] public sealed class ReactionExitTriggered : IComponent { }

    [Action] public sealed class OwnedCombatEntity : IComponent { public int combatID; }
    [Action] public sealed class PreviousAttackPoint : IComponent { public Vector3 from; public Vector3 to; public float time; }
    /// <summary>
    /// A HashSet, like MovementMeleeContacts, so each combat id is stored once.
    /// </summary>
    [Action] public sealed class RailgunPenetrateContacts : IComponent { public HashSet<int> combatIDs; }
}
