/*
 * Indexes entities by combatID through EntityIndex, and also stores a position vector and a
 * rotation quaternion.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UnitCompositeChild : IComponent
    {
        [EntityIndex] public int combatID;
        public Vector3 position;
        public Quaternion rotation;
    }
}
