/*
 * Runs on every simulation clock update while combat is simulating. It publishes the current
 * simulation time to shaders as a global. On ticks that move time forward, it also records a
 * replay snapshot of each live, visible unit and passes the time to that unit's light manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade;
using PhantomBrigade.AI;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Functions.Equipment;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using Pathfinding;
using QFSW.QC;

namespace PhantomBrigade.Combat.Systems
{
    public class ActionRecordingSystem : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly IGroup<CombatEntity> groupUnits;
        readonly List<CombatEntity> unitBuffer = new List<CombatEntity>();

        public ActionRecordingSystem(Contexts context) : base(context.combat)
        {
            combat = context.combat;
            // Unlike the reaction system, landing units are not excluded here, so they are
            // snapshotted too.
            groupUnits = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.Position)
                .NoneOf(CombatMatcher.Destroyed, CombatMatcher.Hidden));
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        /// <summary>
        /// The property ID is resolved once, so each tick sets the global by integer ID.
        /// </summary>
        static readonly int shaderID_TimeSimulation = UnityEngine.Shader.PropertyToID("_TimeSimulation");

        protected override void Execute(List<CombatEntity> entities)
        {
            if (!combat.Simulating || !IDUtility.IsGameLoaded())
                return;

            float simulationTime = combat.simulationTime.f;
            float simulationTimeDelta = combat.simulationDeltaTime.f;

            // This is set before the time-step check, so shaders still receive the current time on
            // ticks where time does not advance.
            Shader.SetGlobalFloat(shaderID_TimeSimulation, simulationTime);

            if (simulationTimeDelta <= 0f)
                return;

            int turn = combat.currentTurn.i - (combat.Simulating ? 1 : 0);
            int turnLength = combat.turnLength.i;

            var unitEntities = groupUnits.GetEntities(unitBuffer);
            foreach (var unitEntity in unitEntities)
            {
                // A snapshot is taken for every listed unit on each forward tick, whether or not
                // it has a view.
                CombatReplayHelper.OnUnitSnapshot(unitEntity, true);

                if (unitEntity.hasCombatView)
                    unitEntity.combatView.view.visualManager.GetLightManager().OnTimeChange(simulationTime);
            }
        }
    }
}
