/*
 * Forwards progress changes on overworld action entities to the overworld process view, sending
 * one notification per changed action id in each batch.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldActionProgressLink : Entitas.ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionProgressLink(Contexts contexts) : base(contexts.overworldAction)
        {
	        
        }

        protected override Entitas.ICollector<OverworldActionEntity> GetTrigger(Entitas.IContext<OverworldActionEntity> context)
        {
	        return context.CreateCollector(OverworldActionMatcher.Progress);
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
	        // Progress is checked again because an entity collected on gaining it may lose it
	        // before the batch runs. Those entities, and actions without a data key, are skipped.
	        return entity.hasDataKeyOverworldAction && entity.hasProgress;
        }

        protected override void Execute(List<OverworldActionEntity> entities)
        {
	        for (int i = 0; i < entities.Count; i++)
	        {
		        var actionEntity = entities[i];
		        
                CIViewOverworldProcess.ins.OnActionChanged(actionEntity.id.id);
	        }
        }
    }
}
