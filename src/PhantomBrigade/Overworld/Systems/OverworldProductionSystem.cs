/*
 * Advances production timers on overworld producer entities each time simulation time changes.
 * Each producer uses the production settings on its blueprint. It produces only while its stored
 * output is below the limit, its persistent link resolves and its faction is allowed. When the
 * countdown runs out, the timer restarts, one unit is stored and the completion events are invoked
 * on the producer.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldProductionSystem : ReactiveSystem<OverworldEntity>
    {
        private IGroup<OverworldEntity> producerGroup;
        private OverworldContext overworld;

        public OverworldProductionSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            producerGroup = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(
                    OverworldMatcher.DataLinkOverworldEntityBlueprint,
                    OverworldMatcher.Producer)
                .NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!IDUtility.IsGameLoaded())
                return;

            float deltaTime = overworld.simulationDeltaTime.f;
            
            // Fills the shared static buffer rather than allocating a list on every tick.
            var producers = producerGroup.GetEntities(entityBuffer);

            // Iterates from the end, so producers are processed in reverse group order.
            for (int i = producers.Count - 1; i >= 0; i--)
            {
                var e = producers[i];

                var context = e.dataLinkOverworldEntityBlueprint.data.productionProcessed;
                int limit = context.limit;

                int outputStored = e.productionOutputStored.i;
                // Once stored output reaches the limit, the countdown freezes until the output
                // drops; a limit of 0 or less means nothing is ever produced.
                if (outputStored >= limit)
                    continue;

                var linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(e);
                if (linkedPersistentEntity == null)
                    continue;

                // Production is allowed when the entity has no faction, or no controlling factions
                // are listed, or its faction is in the list.
                bool canMine = !linkedPersistentEntity.hasFaction ||
                    context.controllingFactions == null ||
                    context.controllingFactions.Count == 0 ||
                    context.controllingFactions.Contains(linkedPersistentEntity.faction.s);
                if (!canMine)
                    continue;

                float countdown = e.productionCountdown.f;
                // The duration has a floor of 1 time unit, so a zero or negative setting can't
                // cause production every tick.
                float producingDuration = Mathf.Max(1, context.duration);

                countdown -= deltaTime;
                // Overshoot is discarded: with a countdown of 0.5 and a delta of 2, the timer
                // resets to the full duration, and only one unit is stored per tick however large
                // the delta.
                if (countdown <= 0)
                {
                    e.ReplaceProductionCountdown(producingDuration);
                    e.ReplaceProductionOutputStored(outputStored + 1);
                    if (context.eventsOnCompletion != null)
                    {
                        foreach (string evt in context.eventsOnCompletion)
                            OverworldProductionUtility.InvokeEvent(evt, e);
                    }
                }
                else
                {
                    e.ReplaceProductionCountdown(countdown);
                }
            }
        }

        private static List<OverworldEntity> entityBuffer = new List<OverworldEntity>();
    }
}
