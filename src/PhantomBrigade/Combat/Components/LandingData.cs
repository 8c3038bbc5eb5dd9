/*
 * Bundles a started boolean with a final position vector and a final direction vector on a Combat
 * entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class LandingData : IComponent
    {
        public bool started;
        public Vector3 positionFinal;
        public Vector3 directionFinal;
    }
}
