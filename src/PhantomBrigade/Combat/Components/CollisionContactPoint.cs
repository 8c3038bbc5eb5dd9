/*
 * Records a contact position and its normal on an entity; the Entitas-generated RemoveComponent
 * cleanup system takes the component away when cleanup runs.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
    [Cleanup(CleanupMode.RemoveComponent)]
    [Combat]
    public sealed class CollisionContactPoint : IComponent
    {
        public Vector3 position;
        public Vector3 normal;
    }
}
