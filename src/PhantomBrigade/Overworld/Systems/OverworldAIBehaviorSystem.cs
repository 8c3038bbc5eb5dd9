/*
 * Ticks the behavior tree of every overworld agent that is not destroyed, once per batch of
 * simulation-time changes. The collected entities serve only as a trigger: Filter accepts all of
 * them, and Execute ignores that list and walks the behavior group instead.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIBehaviorSystem : ReactiveSystem<OverworldEntity>
    {
        public IGroup<OverworldEntity> behaviorGroup;
        
        public OverworldAIBehaviorSystem(Contexts contexts) : base(contexts.overworld)
        {
            behaviorGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.AgentBehavior).NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) 
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity) 
        {
	        return true;
        }

        protected override void Execute(List<OverworldEntity> entities) 
        {
	        var behaviorEntities = behaviorGroup.GetEntities();
	        for (int i = behaviorEntities.Length - 1; i >= 0; i--)
	        {
		        var entity = behaviorEntities[i];
		        // A tree whose root node has terminated is not ticked again by this system, so its
		        // agent stays idle here.
		        if (!entity.agentBehavior.Tree.RootNode.IsTerminated)
		        {
			        entity.agentBehavior.Tree.Tick(entity);
		        }
	        }
        }
    }
}
