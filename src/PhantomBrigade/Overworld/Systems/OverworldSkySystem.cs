/*
 * Drives the sky from the overworld time of day whenever that component changes. It sets the sky
 * cycle hour and keeps the night flag matched to the sky's sunrise and sunset. It also sends a
 * day-night blend value to audio whenever that value moves. Ambient light and reflections are
 * refreshed at once the first time. After that, a refresh happens only when the time has moved
 * past a configured threshold since the last one, and it runs through DelayedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSkySystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Static, so the last value sent to audio is shared across instances and outlives any
        /// single system.
        /// </summary>
        static float musicTimeLast = 0f;
        private readonly OverworldContext overworld;

        public OverworldSkySystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.TimeOfDay);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasTimeOfDay;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            TOD_Sky skyLinked = TOD_Sky.Instance;
            if (skyLinked == null) return;

            float timeOfDay = overworld.timeOfDay.f;
            skyLinked.Cycle.Hour = timeOfDay;

            float sunrise = skyLinked.SunriseTime;
            float sunset = skyLinked.SunsetTime;
            bool isNight = timeOfDay < sunrise || timeOfDay > sunset;
            // Compared first so the flag is assigned only when day turns to night or back.
            if (isNight != overworld.isTimeOfDayNight)
            {
                overworld.isTimeOfDayNight = isNight;
            }

            // A value of 1 means full night and 0 means full day. With sunset at 18, time 17 falls
            // in 16..18 and gives 0.5. With sunrise at 6, time 7 gives 1 - 0.5 = 0.5, any time at
            // or before sunrise gives 1, and noon (12, which takes the else branch) clamps to 8
            // and gives 0.
            float dayOrNightRatio = 0f;
            if (timeOfDay > 12f)
            {
                // Blend toward night over the two hours before sunset
                float highValue = sunset;
                float lowValue = (sunset - 2f);
                float lerp = Mathf.Clamp(timeOfDay, lowValue, highValue);
                dayOrNightRatio = Mathf.InverseLerp(lowValue, highValue, lerp);
            }
            else
            {
                // Blend away from night over the two hours after sunrise
                float lowValue = (sunrise - 0f);
                float highValue = (sunrise + 2f);
                float lerp = Mathf.Clamp(timeOfDay, lowValue, highValue);
                dayOrNightRatio = 1f - Mathf.InverseLerp(lowValue, highValue, lerp);
            }

            // Values within tolerance of either end are pinned to exactly 0 or 1, so the ends are
            // stored and sent exactly.
            if (UtilityMath.RoughlyEqual(dayOrNightRatio, 1f))
            {
                dayOrNightRatio = 1f;
            }
            if (UtilityMath.RoughlyEqual(dayOrNightRatio, 0f))
            {
                dayOrNightRatio = 0f;
            }

            if (!UtilityMath.RoughlyEqual(dayOrNightRatio, musicTimeLast))
            {
                // Scaled to a 0 to 100 range for the audio parameter.
                AudioUtility.CreateAudioSyncUpdate("time_of_day", dayOrNightRatio * 100f);
                musicTimeLast = dayOrNightRatio;
            }

            if (!overworld.hasTimeOfDayRenderedLast)
            {
                // The first refresh happens immediately; later refreshes go through DelayedUpdate.
                overworld.ReplaceTimeOfDayRenderedLast(timeOfDay);
                skyLinked.UpdateAmbient();
                skyLinked.UpdateReflection();
            }
            else
            {
                // Get last time it was rendered
                float timeRenderedLast = overworld.timeOfDayRenderedLast.f;

                // If time has not changed meaningfully since skybox was last rendered, abort processing
                if (Mathf.Abs(timeOfDay - timeRenderedLast) < DataLinker<DataContainerSettingsOverworld>.data.skyRenderTimeThreshold)
                    return;

                // The stored time moves only when a refresh is scheduled, so small changes
                // accumulate until together they pass the threshold.
                overworld.ReplaceTimeOfDayRenderedLast(overworld.timeOfDay.f);
                Co.DelayFrames(1, DelayedUpdate);
            }
        }

        /// <summary>
        /// Fetches the sky again rather than reusing the earlier reference, and does nothing if no
        /// instance exists when it runs.
        /// </summary>
        private void DelayedUpdate()
        {
            TOD_Sky skyLinked = TOD_Sky.Instance;
            if (skyLinked == null) return;

            skyLinked.UpdateAmbient();
            skyLinked.UpdateReflection();
        }
    }
}
