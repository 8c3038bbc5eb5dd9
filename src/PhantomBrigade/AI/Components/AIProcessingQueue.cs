/*
 * Unique AI-context component holding a priority queue of CombatAIBehaviorInvokeSystem planning
 * nodes, plus the node currently in progress.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Priority_Queue;
using PhantomBrigade.AI.Systems;

namespace PhantomBrigade.AI.Components
{
    [AI, Unique]
    public sealed class AIProcessingQueue : IComponent
    {
        public FastPriorityQueue<CombatAIBehaviorInvokeSystem.PlanningNode> processingQueue;
        public CombatAIBehaviorInvokeSystem.PlanningNode inProgressNode;
    }
}
