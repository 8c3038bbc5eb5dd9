/*
 * Empty AI-context flag component that carries no data beyond its presence on an entity.
 */
using Entitas;
using PhantomBrigade.Data;
using Entitas.CodeGeneration.Attributes;
using Priority_Queue;
using PhantomBrigade.Functions;
using UnityEngine;

namespace PhantomBrigade.AI.Components
{
    [AI]
    public sealed class PilotActive : IComponent
    {
    }
}
