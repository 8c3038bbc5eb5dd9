/*
 * Reacts to overworld action entities getting the Destroyed flag. Each one is logged and the
 * overworld process view is told to drop it by its id. Only actions that carry an overworld action
 * data key pass Filter.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldActionDestructionLink : Entitas.ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionDestructionLink(Contexts contexts) : base(contexts.overworldAction)
        {
	        
        }

        protected override Entitas.ICollector<OverworldActionEntity> GetTrigger(Entitas.IContext<OverworldActionEntity> context)
        {
	        return context.CreateCollector(OverworldActionMatcher.Destroyed);
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
	        return entity.hasDataKeyOverworldAction;
        }

        protected override void Execute(List<OverworldActionEntity> entities)
        {
	        for (int i = 0; i < entities.Count; i++)
	        {
		        var actionEntity = entities[i];
		        
		        Debug.Log($"Action {actionEntity.id.id} is now destroyed");
		        
                // Only the view is told of the removal here; the entity itself is not changed by
                // this system.
                CIViewOverworldProcess.ins.OnActionRemoved(actionEntity.id.id);
	        }
        }
    }
}
