/*
 * Each time simulation time changes, subtracts the simulation delta from the ReinforcementCooldown
 * of every entity that is not destroyed. The component is removed once the value falls below zero.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldReinforcementCooldownSystem : ReactiveSystem<OverworldEntity>
    {
        Entitas.IGroup<OverworldEntity> cooldowns;
        OverworldContext overworld;
        
        public OverworldReinforcementCooldownSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            // Destroyed entities are excluded by the group itself, so their cooldowns are left
            // untouched.
            cooldowns = contexts.overworld.GetGroup
            (
                OverworldMatcher.AllOf(OverworldMatcher.ReinforcementCooldown)
                .NoneOf(OverworldMatcher.Destroyed)
            );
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
            float dt = overworld.simulationDeltaTime.f;

            var cooldownEntities = cooldowns.GetEntities();

            // Iterates a snapshot array from the end, so removing components during the loop is
            // harmless.
            for (int i = cooldownEntities.Length - 1; i >= 0; i--)
            {
                var entity = cooldownEntities[i];

                float cooldown = entity.reinforcementCooldown.f;
                cooldown -= dt;
                // Zero is kept for one more tick. For example, 0.5 minus dt 0.5 stores 0, and the
                // following tick goes negative and removes the component.
                if (cooldown >= 0f)
                    entity.ReplaceReinforcementCooldown(cooldown);
                else
                    entity.RemoveReinforcementCooldown();
            }

        }
    }
}
