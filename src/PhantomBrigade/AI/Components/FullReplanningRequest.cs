/*
 * Small AI-context components: a unique full-replan request flag that CombatAIReplanSystem
 * consumes, the agent flag, unique simulation and planning times, and a per-entity last run time.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.AI.Components
{
    [AI, Unique]
    public sealed class FullReplanningRequest : IComponent
    {
    }

    /// <summary>
    /// The empty flag prefix gives the generated flag property the bare name Agent, as read in
    /// linkedAgent.Agent.
    /// </summary>
    [AI, FlagPrefix( "" )]
    public sealed class Agent : IComponent
    {
    }

    [AI, Unique]
    public sealed class SimulationTime : IComponent
    {
        public float f;
    }

    [AI, Unique]
    public sealed class PlanningTime : IComponent
    {
        public float current;
        public float turnTime;
    }

    [AI]
    public sealed class LastBehaviourRunTime : IComponent
    {
        public float f;
    }
}
