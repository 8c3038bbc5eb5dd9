/*
 * On each simulation time change, moves the vision-range and AI-visibility multipliers of every
 * enabled, non-destroyed observer toward targets scaled by the weather. Weather is sampled once
 * per observer. When the observer is the player base, the weather is also stored on the context,
 * written into the player's persistent memory and passed to the overworld root view. The weather's
 * blue channel picks a weather level, and the player's factor is pulled back toward 1 by the
 * sensor_rain_effect base stat. Current values step toward their targets at a rate scaled by
 * simulation delta time, so changes show gradually.
 */
using System.Collections.Generic;

using Entitas;

using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;

using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldObserverRangeAnimationSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        private readonly IGroup<OverworldEntity> observerGroup;
        /// <summary>
        /// This buffer is reused by GetEntities, which refills it on each call, so the observer
        /// snapshot is not allocated anew every tick.
        /// </summary>
        private readonly List<OverworldEntity> observerBuffer = new List<OverworldEntity>();

        public OverworldObserverRangeAnimationSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;

            observerGroup = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.Position, OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.Observer));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every collected entity is accepted because Execute reads context-level time and
            // walks the observer group, not the triggering entities.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {

            // Delta time sets the tween step, so the system does nothing until both time
            // components exist.
            if (!overworld.hasSimulationTime || !overworld.hasSimulationDeltaTime)
                return;

            float deltaTimeScaled = overworld.simulationDeltaTime.f;
            float tweenRate = DataShortcuts.overworld.visionTweenRate;

            var observers = observerGroup.GetEntities(observerBuffer);
            if (observers == null || observers.Count == 0)
                return;

            var player = IDUtility.playerBaseOverworld;
            if (player == null)
                return;

            int playerBaseID = player.id.id;

            for (int i = 0; i < observers.Count; i++)
            {
                var observer = observers[i];
                if (observer == null || !observer.isEnabled || observer.isDestroyed)
                    continue;

                var position = observer.position.v;
                bool observerIsPlayer = observer.id.id == playerBaseID;

                // The same crawler-based call is made for every observer, whatever that observer's
                // own position.
                var weather = WeatherManager.instance.GetWeatherAtCrawler();

                if (observerIsPlayer)
                {
                    overworld.ReplacePlayerWeather(weather);
                    var playerEntity = IDUtility.playerBasePersistent;

                    float precipitation = WeatherManager.GetPrecipitationIntensityFromColor(weather, true);
                    // weather.b is the value that the weather level thresholds are compared
                    // against, while the rain value comes from a separate precipitation
                    // conversion.
                    OverworldUtility.SetMemoryFloat(playerEntity, "world_auto_weather_full", weather.b);
                    OverworldUtility.SetMemoryFloat(playerEntity, "world_auto_weather_rain", precipitation);

                    CIViewOverworldRoot.ins.OnWeatherChange(weather.b);
                }

                // The neutral value of 1 stays in place when the rain effect is off or no weather
                // levels are configured.
                float visionMultiplierPlayer = 1f;
                float visionMultiplierEnemy = 1f;
                if (DataShortcuts.overworld.visionRainEffect)
                {
                    var weatherLevels = DataShortcuts.overworld.weatherLevelsSorted;
                    if (weatherLevels != null && weatherLevels.Count > 0)
                    {
                        int levelCount = weatherLevels.Count;
                        int lastLevelIndex = levelCount - 1;

                        for (int l = 0; l < levelCount; l++)
                        {
                            var level = weatherLevels[l];

                            // The first level whose threshold the weather value does not exceed
                            // wins, and a value above every threshold falls to the last level. For
                            // example, with thresholds 0.3, 0.6 and 1.0, a value of 0.45 fails the
                            // first check and passes the second.
                            if (weather.b <= level.threshold || l == lastLevelIndex)
                            {
                                visionMultiplierPlayer = level.visionMultiplierPlayer;
                                visionMultiplierEnemy = level.visionMultiplierEnemy;

                                if (observerIsPlayer)
                                {
                                    float effect = BasePartUtility.GetBaseStat("sensor_rain_effect");
                                    // The stat is clamped to 0..1, where 0 keeps the level's
                                    // multiplier and 1 removes it entirely; for example, a level
                                    // value of 0.6 with an effect of 0.5 gives 0.8.
                                    visionMultiplierPlayer = Mathf.Lerp(visionMultiplierPlayer, 1f, Mathf.Clamp01(effect));
                                }

                                break;
                            }
                        }
                    }
                }

                if (observer.hasObserverVisionRangeMultiplier)
                {
                    var comp = observer.observerVisionRangeMultiplier; 
                    // The target is rebuilt every tick from the stored base target, and only
                    // current is written back, so the weather factor never compounds into the
                    // stored target.
                    float targetMult = comp.target * visionMultiplierPlayer;
                    float currentMult = comp.current;

                    if (!Mathf.Approximately(currentMult, targetMult))
                    {
                        // MoveTowards never overshoots: with current 1, target 0.6, delta 0.1 and
                        // rate 2, the step is 0.2 and current becomes 0.8.
                        currentMult = Mathf.MoveTowards(currentMult, targetMult, deltaTimeScaled * tweenRate);
                        // Replacing this component is what triggers
                        // OverworldObserverVisionRangeLinkSystem to pass the new value to the
                        // view.
                        observer.ReplaceObserverVisionRangeMultiplier(currentMult, comp.target);
                    }
                }

                if (observer.hasAITargetableVisibilityMultiplier)
                {
                    var comp = observer.aITargetableVisibilityMultiplier;
                    // This side uses the enemy weather factor, which the sensor stat never
                    // adjusts.
                    float targetMult = comp.target * visionMultiplierEnemy;
                    float currentMult = comp.current;

                    if (!Mathf.Approximately(currentMult, targetMult))
                    {
                        currentMult = Mathf.MoveTowards(currentMult, targetMult, deltaTimeScaled * tweenRate);
                        observer.ReplaceAITargetableVisibilityMultiplier(currentMult, comp.target);
                    }
                }
            }
        }
    }
}
