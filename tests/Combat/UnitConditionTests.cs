/*
 * Drives the heat dissipation, overheating and barrier regeneration systems one step at a time on
 * a CombatUnit. Step sets delta time, then simulation time, then runs the system once. Each test
 * loads its own simulation settings through the unit, and disposing the unit loads the default
 * settings again.
 */
using System.Collections.Generic;
using PhantomBrigade.Combat.Systems;
using Xunit;

namespace Tests.Combat
{
    /// <summary> Heat and barrier of units in combat, kept by the systems every simulation step. </summary>
    [Collection("Combat")]
    public class UnitConditionTests
    {
        /// <summary>
        /// Both clock values are replaced before Execute because the systems read them from the
        /// combat context; delta defaults to the 0.1 s the unit starts with.
        /// </summary>
        static void Step(global::Entitas.IExecuteSystem system, float time, float delta = 0.1f)
        {
            var combat = CombatUnit.Contexts.combat;
            combat.ReplaceSimulationDeltaTime(delta);
            combat.ReplaceSimulationTime(time);
            system.Execute();
        }

        [Fact]
        public void HeatDissipatesAtTheUnitRateNeverBelowZeroAndFasterInWater()
        {
            using var unit = new CombatUnit("mech", new Dictionary<string, float> { ["heat_dissipation"] = 20f }, ("core", 100f, 0f, 1));
            unit.Simulation("fieldDissipationMultiplierWater: 3\n");
            var system = new HeatDissipationSystem(CombatUnit.Contexts);
            unit.combat.AddHeat(10f);

            // Rate 20 over 0.25 s removes 5 of the 10, leaving 5.
            Step(system, 1f, 0.25f);
            Assert.Equal(5f, unit.combat.heat.f, 4);
            unit.combat.AddUnitScenarioTags(new HashSet<string> { "in_field_water" });
            // In water the rate is tripled: 20 x 3 x 0.1 = 6 exceeds the 5 left, and heat stops at
            // 0 rather than going negative.
            Step(system, 1.1f);
            Assert.Equal(0f, unit.combat.heat.f, 4);

            // A wrecked unit with no dissipation of its own still cools at 35.
            unit.persistent.ReplaceStatCacheUnit(new Dictionary<string, float>(), new Dictionary<string, float>());
            unit.persistent.isWrecked = true;
            unit.combat.RemoveUnitScenarioTags();
            unit.combat.ReplaceHeat(10f);
            // 35 x 0.1 s = 3.5 taken off 10 leaves 6.5.
            Step(system, 1.2f);
            Assert.Equal(6.5f, unit.combat.heat.f, 4);
        }

        [Fact]
        public void UnitAboveItsHeatLimitOverheatsTakesHeatDamageEachTickAndRecoversWhenCool()
        {
            var stats = new Dictionary<string, float> { ["overheat_limit"] = 100f, ["overheat_buffer"] = 20f, ["hp"] = 800f, ["barrier"] = 200f };
            using var unit = new CombatUnit("mech", stats, ("core", 800f, 200f, 1));
            unit.Simulation("overheatDuration: 5\noverheatTickInterval: 0.5\noverheatDamagePerTick: 0.02\noverheatBuildupPerTick: 0.25\n");
            var system = new OverheatingSystem(CombatUnit.Contexts);
            var damage = CombatUnit.Contexts.combat.GetGroup(CombatMatcher.DamageEvent);

            unit.combat.AddHeat(150f);
            // Heat 150 passes the limit of 100, so overheating starts at time 1 and heat is capped
            // at 120; no tick is due yet, so no damage event exists.
            Step(system, 1f);
            Assert.Equal(1f, unit.combat.overheating.timeOnStart);
            Assert.True(unit.combat.executionHistory.flags.hadOverheated);
            Assert.Equal(120f, unit.combat.heat.f); // limit plus buffer
            Assert.Empty(damage.GetEntities());

            // 1.6 s later three ticks are due at once: 3 x 0.02 of hp and barrier.
            Step(system, 2.6f);
            // Three ticks of 0.02 on hp 800 plus barrier 200 make 60, sent as one damage event,
            // and three buildups of 0.25 add up to 0.75 of timed_burn.
            var hit = Assert.Single(damage.GetEntities());
            Assert.Equal(60f, hit.inflictedDamage.f);
            Assert.True(hit.isDamageHeat && hit.isDamageDispersed && hit.isDamageSplash);
            Assert.Equal(("timed_burn", 0.75f), (hit.inflictedBuildup.key, hit.inflictedBuildup.amount));
            Assert.Equal(unit.combat.id.id, hit.eventTargetEntity.combatID);

            // With heat down to 50, below the limit, the next step ends overheating well before
            // the 5 s duration runs out.
            unit.combat.ReplaceHeat(50f);
            Step(system, 2.7f);
            Assert.False(unit.combat.hasOverheating);
        }

        [Fact]
        public void BarrierRegeneratesFromRepairChargesOnlyAfterTheDelaySinceTheLastHit()
        {
            using var unit = new CombatUnit("mech", new Dictionary<string, float> { ["barrier_regeneration"] = 0.1f }, ("core", 100f, 100f, 1));
            unit.Simulation("barrierRegenerationDelay: 2\n");
            var system = new BarrierRegenerationSystem(CombatUnit.Contexts);
            var core = unit.parts["core"];
            unit.persistent.isUnitDeployed = true;
            unit.persistent.AddUnitBarrierRepairCharges(0.5f, 1f, 1f);
            core.ReplaceBarrierNormalized(0.5f);
            unit.combat.isBarrierDamaged = true;
            unit.combat.AddLastDamagedTime(1f);

            // At time 2 only 1 s has passed since the hit at time 1, short of the 2 s delay, so
            // the barrier stays at 0.5.
            Step(system, 2f, 1f);
            Assert.Equal(0.5f, core.barrierNormalized.f);
            Assert.False(unit.combat.isBarrierRegenerating);

            // At time 4, 3 s after the hit, regeneration runs: 0.1 per second over 1 s raises the
            // barrier to 0.6 and spends 0.1 of the repair charges, leaving 0.4.
            Step(system, 4f, 1f);
            Assert.Equal(0.6f, core.barrierNormalized.f, 4);
            Assert.Equal(0.4f, unit.persistent.unitBarrierRepairCharges.amount, 4);
            Assert.True(unit.combat.isBarrierRegenerating);
        }

        [Fact]
        public void InUnlimitedRepairModeBarrierRegeneratesWithoutRepairCharges()
        {
            using var unit = new CombatUnit("mech", new Dictionary<string, float> { ["barrier_regeneration"] = 0.1f }, ("core", 100f, 100f, 1));
            unit.Simulation("unlimitedRepairMode: true\nrepairCombatBarrierLimit: 1\n");
            var system = new BarrierRegenerationSystem(CombatUnit.Contexts);
            var core = unit.parts["core"];
            unit.persistent.isUnitDeployed = true;
            core.ReplaceBarrierNormalized(0.5f);
            unit.combat.isBarrierDamaged = true;

            // With no repair charges and no last-hit time, the same 0.1 per second still lifts the
            // barrier from 0.5 to 0.6.
            Step(system, 1f, 1f);
            Assert.Equal(0.6f, core.barrierNormalized.f, 4);
            Assert.True(unit.combat.isBarrierRegenerating);
        }
    }
}
