using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Counts down crash-damage cooldowns each tick. On expiry it clears the matching taken-damage
    /// flag, so the unit can again take that kind of crash damage.
    /// </summary>
    public class CombatDamageCooldownSystem : ReactiveSystem<CombatEntity>
    {
        private CombatContext combat;
        private IGroup<CombatEntity> environmentalCrashDamageCooldowns;
        private IGroup<CombatEntity> unitCrashDamageCooldowns;
        private List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public CombatDamageCooldownSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            environmentalCrashDamageCooldowns = combat.GetGroup(CombatMatcher
                .AllOf(CombatMatcher.EnvironmentalCrashDamageCooldown).NoneOf(CombatMatcher.Destroyed));
            unitCrashDamageCooldowns = combat.GetGroup(CombatMatcher
                .AllOf(CombatMatcher.UnitCrashDamageCooldown).NoneOf(CombatMatcher.Destroyed));
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity) {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Skipped until simulation time exists and during zero-delta ticks such as pauses, so
            // the timers do not churn.
            if (!combat.hasSimulationDeltaTime || !combat.hasSimulationTime)
                return;
            
            float deltaTime = combat.simulationDeltaTime.f;
            if (Mathf.Approximately(deltaTime, 0f))
                return;

            var unitCooldowns = unitCrashDamageCooldowns.GetEntities(entityBuffer);
            // Iterated backwards because removing the cooldown component takes the entity out of
            // the group while the loop runs.
            for (int i = unitCooldowns.Count - 1; i >= 0; i--)
            {
                var unit = unitCooldowns[i];
                float timer = unit.unitCrashDamageCooldown.f;
                timer -= deltaTime;
                if (timer <= 0f)
                {
                    // The component is removed before the flag is cleared. Both must change
                    // together or the unit would stay immune or lose its cooldown.
                    unit.RemoveUnitCrashDamageCooldown();
                    unit.hasTakenUnitCrashDamage = false;
                }
                else
                {
                    unit.ReplaceUnitCrashDamageCooldown(timer);
                }
            }
            
            var environmentCooldowns = environmentalCrashDamageCooldowns.GetEntities();
            for (int i = environmentCooldowns.Length - 1; i >= 0; i--)
            {
                var unit = environmentCooldowns[i];
                float timer = unit.environmentalCrashDamageCooldown.f;
                timer -= deltaTime;
                if (timer <= 0f)
                {
                    unit.RemoveEnvironmentalCrashDamageCooldown();
                    unit.hasTakenEnvironmentalCrashDamage = false;
                }
                else
                {
                    unit.ReplaceEnvironmentalCrashDamageCooldown(timer);
                }
            }
        }
    }
}
