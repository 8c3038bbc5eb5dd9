/*
 * Entitas reactive system that reacts to simulation time updates and expires the player base's
 * temporary rain sensor. When the elapsed time since the timer started exceeds its duration, it
 * removes the temporary sensor part and the timer component, then flags base abilities for unlock
 * and availability refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Functions;
using Entitas;

// Time-based timer that disables rain sensor availability on the main base
public class OverworldAbilityRainSensorSystem : Entitas.ReactiveSystem<OverworldEntity> {
    readonly OverworldContext overworld;

    public OverworldAbilityRainSensorSystem(Contexts context) : base(context.overworld) {
        overworld = context.overworld;
    }

    protected override Entitas.ICollector<OverworldEntity> GetTrigger(Entitas.IContext<OverworldEntity> context) {
        return context.CreateCollector(OverworldMatcher.SimulationTime);
    }

    /// <summary>
    /// Every collected entity passes; Execute works on the player base alone.
    /// </summary>
    protected override bool Filter(OverworldEntity entity) {
        return true;
    }

    protected override void Execute(List<OverworldEntity> entities) {
        var e = IDUtility.playerBaseOverworld;
        // Nothing to expire when there is no player base or no running timer.
        if (e == null || !e.hasAbilityRainSensorTime)
            return;

        float time = overworld.simulationTime.f;
        float delta = overworld.simulationDeltaTime.f;
        // A zero or negative delta means time is not advancing, so expiry is not checked.
        if (delta <= 0f)
            return;

        float timeStarted = e.abilityRainSensorTime.startTime;
        float timeDuration = e.abilityRainSensorTime.duration;

        // Strictly greater: a timer started at 100 with duration 30 is still active at 130 and
        // expires just after.
        if (time - timeStarted > timeDuration) {
            BasePartUtility.TryRemovePart("sensor_rain_temporary");
            e.RemoveAbilityRainSensorTime();

            overworld.isBaseAbilitiesUnlockedRefresh = true;
            overworld.isBaseAbilitiesAvailableRefresh = true;

            Debug.Log($"Deactivating rain sensor ability, due to it reaching its expiration timer after {timeDuration:0.##}");
        }
    }
}
