/*
 * Declares an overworld interaction cooldown value and a Deployed flag with no data.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld]
    public sealed class InteractionCooldown : IComponent { public float f; }

    [Overworld]
    public sealed class Deployed : IComponent { }
}
