/*
 * Drives Unity physics by hand from combat simulation time while the system is enabled. Enable
 * turns off automatic simulation and transform syncing, runs a warm-up step and resets the physics
 * step components. Disable turns automatic simulation back on. On each simulation time update,
 * Execute syncs transforms, adds the simulation delta to a backlog and runs Physics.Simulate,
 * either in variable substeps or in fixed-length steps.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class PhysicsSystem : ReactiveSystem<CombatEntity>, IEnableSystem, IDisableSystem
    {
        private readonly Contexts _contexts;
        /// <summary>
        /// Simulation time that physics has not used up yet; it carries over between Execute calls.
        /// </summary>
        private float accumulatedDelta = 0f;

        public PhysicsSystem(Contexts contexts) : base(contexts.combat)
        {
            _contexts = contexts;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // With automatic simulation on, for example after Disable, nothing is synced or
            // stepped and the backlog does not grow.
            if (Physics.autoSimulation)
                return;

            // Nothing else syncs for headless simulation Physics.Simulate calls
            Physics.SyncTransforms();

            var combat = _contexts.combat;

            // dt is added to the backlog only while the physics step components exist, and Enable
            // sets them.
            if (combat.hasSimulationTime && combat.hasPhysicsStep && combat.hasPhysicsStepLength)
            {
                float dt = combat.simulationDeltaTime.f;
                float physicsStepLengthDefault = DataShortcuts.sim.defaultPhysicsStep;
                accumulatedDelta += dt;

                // Variable timestep or fixed physics steps based on accumulated simulation dt
                if (DataShortcuts.sim.allowPhysicsSubstepping)
                {
                    // Substepping runs at most one Simulate per Execute. Below the minimum,
                    // nothing runs and time keeps building up; up to the default step, all
                    // accumulated time is simulated in one call.
                    if (accumulatedDelta <= DataShortcuts.sim.minimumSubstepLength)
                        return;
                    else if (accumulatedDelta <= physicsStepLengthDefault)
                    {
                        Physics.Simulate(accumulatedDelta);
                        accumulatedDelta = 0f;
                        return;
                    }

                    // Above the default, one step runs, of the default length or of the maximum
                    // length when the backlog exceeds the maximum. Example: default 0.02, maximum
                    // 0.05 and a backlog of 0.08 run 0.05 and leave 0.03 for the next call.
                    float stepLength = physicsStepLengthDefault;
                    if (accumulatedDelta > DataShortcuts.sim.maximumStepLength)
                        stepLength = DataShortcuts.sim.maximumStepLength;
                    accumulatedDelta -= stepLength;

                    Physics.Simulate(stepLength);
                }
                else
                {
                    // Fixed mode steps once for each full default step accumulated, and leftover
                    // time carries over. A step length of 0 would never use up the time, so no
                    // step runs then.
                    while (physicsStepLengthDefault > 0f && accumulatedDelta >= physicsStepLengthDefault)
                    {
                        accumulatedDelta -= physicsStepLengthDefault;
                        Physics.Simulate(physicsStepLengthDefault);
                    }
                }
            }
        }

        public void Enable()
        {
            Physics.autoSimulation = false;
            Physics.autoSyncTransforms = false;
            
            // First step seems to be noticeably long so use 1 step to warm up
            Physics.Simulate(DataShortcuts.sim.preWarmStep);

            // Uses the shared Contexts instance rather than the one passed to the constructor.
            var combatContext = Contexts.sharedInstance.combat;
            combatContext.ReplacePhysicsStep(0);
            combatContext.ReplacePhysicsStepLength(DataShortcuts.sim.defaultPhysicsStep);
        }

        public void Disable()
        {
            // autoSyncTransforms stays off after Disable; only automatic simulation is turned back
            // on.
            Physics.autoSimulation = true;
            Physics.autoSyncTransforms = false;
        }
    }
}
