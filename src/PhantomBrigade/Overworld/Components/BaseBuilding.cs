/*
 * Declares Unique base-building components, each held once in the Overworld context: string sets
 * of unlocked, available and active abilities, per-key counts of installed parts and float stats,
 * plus empty Refresh flags beside the unlocked and available sets.
 */
using UnityEngine;
using Entitas;
using System.Collections.Generic;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld, Unique]
    public sealed class BaseAbilitiesUnlockedRefresh : IComponent { }

    [Overworld, Unique]
    public sealed class BaseAbilitiesUnlocked : IComponent { public HashSet<string> s; }

    [Overworld, Unique]
    public sealed class BaseAbilitiesAvailableRefresh : IComponent { }

    [Overworld, Unique]
    public sealed class BaseAbilitiesAvailable : IComponent { public HashSet<string> s; }

    [Overworld, Unique]
    public sealed class BaseAbilitiesActive : IComponent { public HashSet<string> s; }

    /// <summary>
    /// SortedDictionary keeps entries ordered by key, so enumerating parts or stats gives the same
    /// order for the same contents.
    /// </summary>
    [Overworld, Unique]
    public sealed class BasePartsInstalled : IComponent { public SortedDictionary<string, int> s; }

    [Overworld, Unique]
    public sealed class BaseStats : IComponent { public SortedDictionary<string, float> s; }
}
