/*
 * Sets each province's simulation-awake flag on a countdown stored on the overworld context. Once
 * per wake interval it checks the player base position against every province's border bounds. A
 * province is awake only if the player base is inside the bounds or within the wake radius, the
 * "feature_nav" feature is unlocked with at least 3 points, and escalation is not disabled for
 * that province.
 */
using UnityEngine;
using PhantomBrigade.Overworld.Components;
using Entitas;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using UnityEngine.AI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Pool;
using Random = UnityEngine.Random;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIProvinceSleepSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// While set, every tick returns at once and the provinces keep whatever awake flags they
        /// had.
        /// </summary>
        public static bool debugDisable = false;

        OverworldContext overworld;
        IGroup<OverworldEntity> provinces;

        public OverworldAIProvinceSleepSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            provinces = overworld.GetGroup(OverworldMatcher.DataKeyOverworldProvince);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (debugDisable || !IDUtility.IsGameLoaded())
                return;

            float dt = overworld.simulationDeltaTime.f;

            // A new timer starts at 0, so the first tick after it is created reaches zero and runs
            // the evaluation at once.
            if (!overworld.hasProvinceSleepTimer)
                overworld.ReplaceProvinceSleepTimer(0f);

            var timer = overworld.provinceSleepTimer;
            // The timer is changed in place on the component, so no replace event fires for it.
            timer.timerLeft -= dt;

            if (timer.timerLeft > 0f)
                return;

            // The timer is reset before the player check, so a missing player base still waits a
            // full interval. With an interval of 2 and dt 0.5, provinces are evaluated every
            // fourth tick.
            timer.timerLeft = DataShortcuts.overworld.provinceWakeUpdateInterval;

            var playerBase = IDUtility.playerBaseOverworld;

            if (playerBase == null || !playerBase.hasPosition)
                return;

            // Fewer than 3 points counts as locked even when the feature reports unlocked, and
            // awakeFinal then puts every province to sleep.
            bool epNavDone = OverworldUtility.IsFeatureUnlocked("feature_nav", out int ptsNav);
            if (ptsNav < 3)
                epNavDone = false;

            var origin = playerBase.position.v;

            float wakeRadius = DataShortcuts.overworld.provinceWakeRadius;
            // Distances are compared squared to avoid a square root; a radius of 50 becomes 2500.
            float wakeRadiusSqr = wakeRadius * wakeRadius;

            foreach (var province in provinces)
            {
                var provinceBlueprint = DataMultiLinkerOverworldProvinceBlueprint.GetEntry(province.dataKeyOverworldProvince.s, false);

                // A province whose blueprint key has no entry is never awake. Contains makes a
                // player base inside the bounds count as awake whatever SqrDistance returns.
                bool awake = provinceBlueprint != null && (provinceBlueprint.borderBounds.SqrDistance(origin) < wakeRadiusSqr || provinceBlueprint.borderBounds.Contains(origin));
                bool awakeFinal = epNavDone && provinceBlueprint != null && !provinceBlueprint.escalationDisabled && awake;

                if (province.isProvinceSimulationAwake != awakeFinal)
                    province.isProvinceSimulationAwake = awakeFinal;
            }
        }
    }
}
