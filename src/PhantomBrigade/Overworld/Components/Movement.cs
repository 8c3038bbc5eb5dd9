/*
 * Declares overworld movement components: a Movable flag, the current speed, a limit, a multiplier
 * and a tween for that multiplier, a rotate-to-facing flag with its damping velocity, and two
 * Unique request flags. The request flags carry Cleanup(DestroyEntity), so Entitas destroys their
 * entities in its generated cleanup step.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld]
    public sealed class Movable : IComponent { }

    [Overworld]
    public sealed class MovementSpeedCurrent : IComponent { public float f; }

    [Overworld]
    public sealed class MovementSpeedLimit : IComponent { public float f; }

    [Overworld]
    public sealed class MovementSpeedMultiplier : IComponent { public float f; }

    [Overworld]
    public sealed class MovementSpeedMultiplierTween : IComponent 
    { 
        public float fromVal;
        public float toVal;
        public float holdTime;
        public float rampTime;
        public float timer;
    }

    [Overworld]
    public sealed class RotateToFacing : IComponent { }

    [Overworld]
    public sealed class RotationDampingVelocity : IComponent { public Vector3 v; }

    [Overworld, Unique, Cleanup(CleanupMode.DestroyEntity)]
    public sealed class MovementAttemptRequest : IComponent { }

    [Overworld, Unique, Cleanup(CleanupMode.DestroyEntity)]
    public sealed class TargetingAttemptRequest : IComponent { }
}
