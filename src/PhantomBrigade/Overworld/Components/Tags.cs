/*
 * Declares overworld tag and data components for sensing and roles: flags for observers,
 * detection, recognition, cloaking, player knowledge and player ranges, a detection meter and
 * status, squad role tags, war objective tags, and time values for battle sites and recapture.
 * Most are empty flags, which Entitas exposes as bool properties. The rest carry one to three
 * values.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld]
    public sealed class Blip : IComponent { public float size; }

    [Overworld]
    public sealed class AITargetable : IComponent { public int priority; }

    /// <summary>
    /// current and target are stored apart, so a reader can tell the value in effect from the one
    /// it is set to reach.
    /// </summary>
    [Overworld]
    public sealed class AITargetableVisibilityMultiplier : IComponent { public float current; public float target; }

    [Overworld]
    public sealed class Observer : IComponent { }

    [Overworld]
    public sealed class Detectable : IComponent { }

    [Overworld]
    public sealed class Recognisable : IComponent { }

    [Overworld]
    public sealed class Observable : IComponent { }

    [Overworld]
    public sealed class Trackable : IComponent { }

    [Overworld]
    public sealed class Cloaked : IComponent { }

    [Overworld]
    public sealed class PlayerKnown : IComponent { }

    [Overworld]
    public sealed class PlayerRecognized : IComponent { }

    [Overworld]
    public sealed class PlayerSensorContactTimestamp : IComponent { public float timeStamp; }

    [Overworld]
    public sealed class PlayerDetectionMeter : IComponent { public int idOverworld; public float detectionAmount; public float tickTimer; }

    [Overworld]
    public sealed class PlayerDetectionStatus : IComponent 
    { 
        /// <summary>
        /// Hinted shares InProgress's underlying value, so comparisons treat them as equal, and a
        /// switch cannot list both as separate cases.
        /// </summary>
        public DetectionState state;
        /// <summary>
        /// NotDetected is the first member, so a default-constructed status reads NotDetected.
        /// None and Inactive stand for entities without a status; Hinted (the meter is filling)
        /// is the same state as InProgress.
        /// </summary>
        public enum DetectionState { NotDetected, InProgress, Detected, None, Inactive, Hinted = InProgress }
    }

    [Overworld]
    public sealed class InPlayerVisionRange : IComponent { }

    [Overworld]
    public sealed class InPlayerInteractionRange : IComponent { }

    [Overworld]
    public sealed class InSecondaryInteraction : IComponent { }

    [Overworld]
    public sealed class ProvinceTracked : IComponent { }

    [Overworld]
    public sealed class IntelLocked : IComponent { }

    [Overworld]
    public sealed class PatrolSquad : IComponent { }

    [Overworld]
    public sealed class ResponseSquad : IComponent { }

    [Overworld]
    public sealed class ConvoySquad : IComponent { }

    [Overworld]
    public sealed class AssaultSquad : IComponent { }

    [Overworld]
    public sealed class WarObjective : IComponent { }

    [Overworld]
    public sealed class WarObjectiveDecisive : IComponent { }

    [Overworld]
    public sealed class BattleSite : IComponent { public float timeRemaining; }

    [Overworld]
    public sealed class RecaptureProgress : IComponent { public float timeRemaining; }

    [Overworld]
    public sealed class GeneratedSite : IComponent { }
}
