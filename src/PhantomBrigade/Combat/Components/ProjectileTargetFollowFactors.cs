/*
 * Holds two floats, vertical and lateral, that are kept together in one Combat component.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class ProjectileTargetFollowFactors : IComponent
    {
        public float vertical;
        public float lateral;
    }
}
