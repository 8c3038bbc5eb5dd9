/*
 * Counts down the overworld simulation lock and ends it when the time runs out.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSimulationLockProgressSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        public OverworldSimulationLockProgressSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // A matcher alone creates an Added collector, and Entitas treats a replace as an add,
            // so every simulation time update triggers this system.
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Both checks read components on the context, not on the entity passed in.
            return overworld.hasSimulationTime && overworld.hasSimulationLockCountdown;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            float countdown = overworld.simulationLockCountdown.f;
            float delta = overworld.simulationDeltaTime.f;
            // Example: a countdown of 2.0 with a delta of 0.5 becomes 1.5 and is stored. A
            // countdown of 0.3 with a delta of 0.5 becomes -0.2, which ends the lock.
            countdown -= delta;
            
            if (countdown <= 0f)
            {
                AudioUtility.CreateAudioSyncUpdate("gameover");
                // Removing the countdown sends the lock activation system down its unlock path.
                overworld.RemoveSimulationLockCountdown();
                CIViewOverworldState.ins.RefreshHolderVisibility();
                GameEventUtility.OnEventGeneral(GameEventGeneral.OverworldRetreatEnd);
            }
            else
            {
                // Replacing the countdown is not picked up by the activation system's
                // add-or-remove trigger, so the panels stay closed.
                overworld.ReplaceSimulationLockCountdown(countdown);
                CIViewOverworldRestart.ins.OnLockChange(countdown);
            }
        }
    }
}
