/*
 * Equipment-context component storing one int, equipmentID, with no index or default value.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class PrimaryActivationSubsystem : IComponent
    {
        public int equipmentID;
    }
}
