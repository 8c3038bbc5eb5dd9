/*
 * Makes sure overworld entities have AI blackboards whenever their AIAgent component is added or
 * removed. Each collected entity that is enabled and not destroyed gets an empty entity blackboard
 * and an empty data blackboard if it lacks them.
 */
using UnityEngine;
using PhantomBrigade.Overworld.Components;
using Entitas;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using UnityEngine.AI;
using System.Collections.Generic;
using UnityEngine.Pool;
using static UtilityMath;

namespace PhantomBrigade.AIOverworld
{
    public class OverworldAgentSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldAgentSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AIAgent.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // The filter never checks for the AIAgent component itself, so an entity whose agent
            // was just removed still gets any missing blackboards.
            return !entity.isDestroyed && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                // The has-checks keep existing blackboard contents, and Entitas throws if Add is
                // called on an entity that already holds the component.
                if (!entity.hasAgentEntityBlackboard)
                    entity.AddAgentEntityBlackboard(new Dictionary<string, int>());
                if (!entity.hasAgentDataBlackboard)
                    entity.AddAgentDataBlackboard(new Dictionary<string, float>(), new Dictionary<string, Vector3>());
            }
        }
    }
}
