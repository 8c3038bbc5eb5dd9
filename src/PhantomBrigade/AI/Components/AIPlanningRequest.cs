/*
 * A unique AI-context component, so at most one entity carries it, holding the requested planning
 * phase.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;
using PhantomBrigade.AI.BT;

namespace PhantomBrigade.AI.Components
{
    [AI, Unique]
    public sealed class AIPlanningRequest : IComponent
    {
        public AIPhase phase;
    }
}
