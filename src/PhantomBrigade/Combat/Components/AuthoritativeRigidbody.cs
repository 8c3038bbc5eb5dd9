/*
 * Stores one RigidbodyObjectPooled value on a Combat entity; Entitas generates Add, Replace and
 * Remove methods for setting it.
 */
using Entitas;
using UnityEngine;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class AuthoritativeRigidbody : IComponent
    {
        public RigidbodyObjectPooled rb;
    }
}
