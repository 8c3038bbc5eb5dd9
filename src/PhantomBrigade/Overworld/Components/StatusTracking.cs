/*
 * Declares status components for OverworldAction entities: Cancelled, Completed and Active flags,
 * float progress, duration and start time, and string-keyed int counts of invested resources and
 * charges. Being separate flags, several can be set on one entity at once.
 */
using Entitas;
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Overworld.Components
{
    [OverworldAction]
    public sealed class Cancelled : IComponent
    {
    }

    [OverworldAction]
    public sealed class Completed : IComponent
    {
    }

    [OverworldAction]
    public sealed class Active : IComponent
    {
    }

    [OverworldAction]
    public sealed class Progress : IComponent
    {
        public float f;
    }

    [OverworldAction]
    public sealed class Duration : IComponent
    {
        public float f;
    }

    [OverworldAction]
    public sealed class StartTime : IComponent
    {
        public float f;
    }

    [OverworldAction]
    public sealed class InvestedResources : IComponent
    {
        public Dictionary<string, int> s;
    }

    [OverworldAction]
    public sealed class InvestedCharges : IComponent
    {
        public Dictionary<string, int> s;
    }
}
