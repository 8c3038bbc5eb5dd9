/*
 * Declares Unique simulation clock and weather components held once in the Overworld context: a
 * lock countdown, time, delta time, a time scale and a backup scale, time of day with its last
 * rendered value, a night flag and the player weather color.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld, Unique]
    public sealed class SimulationLockCountdown : IComponent { public float f; }

    [Overworld, Unique]
    public sealed class SimulationTime : IComponent { public float f; }

    [Overworld, Unique]
    public sealed class SimulationDeltaTime : IComponent { public float f; }

    [Overworld, Unique]
    public sealed class SimulationTimeScale : IComponent { public float f; }

    /// <summary>
    /// Kept apart from SimulationTimeScale, so one scale can be held while the other changes.
    /// </summary>
    [Overworld, Unique]
    public sealed class SimulationTimeScaleBackUp : IComponent { public float f; }

    [Overworld, Unique]
    public sealed class TimeOfDay : IComponent { public float f; }

    /// <summary>
    /// Stored beside TimeOfDay, so a reader can compare the current value with the last rendered
    /// one.
    /// </summary>
    [Overworld, Unique]
    public sealed class TimeOfDayRenderedLast : IComponent { public float f; }

    [Overworld, Unique]
    public sealed class TimeOfDayNight : IComponent { }

    [Overworld, Unique]
    public sealed class PlayerWeather : IComponent { public Color c; }
}
