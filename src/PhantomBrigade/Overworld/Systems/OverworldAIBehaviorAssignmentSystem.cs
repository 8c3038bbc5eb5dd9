/*
 * Whenever an enabled, non-destroyed entity gets a new or replaced CurrentAIOrder, the behavior
 * tree named by the order's behaviorKey is fetched, cloned through YAML and installed as the
 * entity's AgentBehavior.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.AIOverworld.BT;
using UnityEngine;
using System.Collections.Generic;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIBehaviorAssignmentSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldAIBehaviorAssignmentSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.CurrentAIOrder);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed && entity.hasCurrentAIOrder;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            foreach (OverworldEntity e in entities)
            {
                // An empty or null key leaves the entity's current behavior in place.
                if (!string.IsNullOrEmpty(e.currentAIOrder.behaviorKey))
                {
                    DataContainerOverworldBehaviorTree dataKeyResult = DataMultiLinker<DataContainerOverworldBehaviorTree>.GetEntry(e.currentAIOrder.behaviorKey, true);
                    // Cloning gives the entity its own copy instead of the data entry's tree
                    // object.
                    DataContainerOverworldBehaviorTree dataBehaviourBuild = UtilitiesYAML.CloneThroughYaml(dataKeyResult);
                    // If the clone has no tree, the previous AgentBehavior is kept.
                    if (dataBehaviourBuild.behaviorTree != null)
                    { e.ReplaceAgentBehavior(dataBehaviourBuild.behaviorTree); }
                }
            }
        }
    }
}
