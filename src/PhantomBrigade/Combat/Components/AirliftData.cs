/*
 * Pairs a start position vector with a start direction vector on a Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class AirliftData : IComponent
    {
        public Vector3 positionStart;
        public Vector3 directionStart;
    }
}
