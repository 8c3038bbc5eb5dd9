/*
 * Drives CombatDamageSystem, and CombatCollisionSystem in the last test, against units built by
 * the CombatUnit helper. The checks cover hits spent on barrier and then integrity, dispersal over
 * the hit table, direction modifiers, tags and heat resistance, delays, stagger crashes, and the
 * loss of a critical part. Each check makes hit entities, then sets the combat context's
 * simulation time and runs the system once, so the hits are consumed at that time. All tests share
 * CombatUnit.Contexts. The last two tests tear down the UI, the scene and the tileset database
 * they set up, or restore them.
 */
using System.Collections.Generic;
using Area;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Combat
{
    /// <summary>
    /// The collection keeps these tests from running in parallel with each other, since all of them
    /// work on the shared CombatUnit.Contexts.
    /// </summary>
    [Collection("Combat")]
    public class CombatDamageTests
    {
        static readonly Dictionary<string, float> noStats = new Dictionary<string, float>();

        /// <summary>
        /// Time is set before Execute, so whatever the system stamps with the current time takes
        /// this value, as lastDamagedTime 1 and destructionTime 2 show.
        /// </summary>
        static void Step(CombatDamageSystem system, float time)
        {
            CombatUnit.Contexts.combat.ReplaceSimulationTime(time);
            system.Execute();
        }

        [Fact]
        public void HitTakesBarrierFirstThenIntegrityAndWrecksThePartAtZero()
        {
            // Each part tuple gives a name, integrity, barrier and hit-table weight: the core has
            // 100 integrity behind 50 barrier and the only entry, and the body has none.
            using var unit = new CombatUnit("tank", noStats, ("core", 100f, 50f, 1), ("body", 100f, 0f, 0));
            var system = new CombatDamageSystem(CombatUnit.Contexts);
            var core = unit.parts["core"];

            // 70 damage empties the 50 barrier and leaves 20 for integrity, so 100 becomes 80, a
            // normalized 0.8.
            var hit = unit.Hit(70f);
            Step(system, 1f);
            Assert.True(hit.isDestroyed);
            Assert.Equal(0f, core.barrierNormalized.f);
            Assert.Equal(0.8f, core.integrityNormalized.f, 4);
            Assert.Equal(50f, unit.combat.executionHistory.values.lostBarrier, 3);
            Assert.Equal(20f, unit.combat.executionHistory.values.lostIntegrity, 3);
            Assert.Equal(1f, unit.combat.lastDamagedTime.t);
            Assert.True(unit.combat.isBarrierDamaged);
            Assert.False(core.isWrecked);

            // 500 far exceeds the 80 left, so integrity stops at 0 and the core is wrecked at time
            // 2; the body, with no hit-table weight, is untouched.
            unit.Hit(500f);
            Step(system, 2f);
            Assert.Equal(0f, core.integrityNormalized.f);
            Assert.True(core.isWrecked);
            Assert.False(core.isFunctional);
            Assert.Equal(2f, core.destructionTime.f);
            Assert.False(unit.parts["body"].isWrecked);
        }

        [Fact]
        public void DispersedDamageFollowsTheHitTableAndSurvivorsTakeTheSharesOfLostParts()
        {
            // The core holds three hit-table entries and the body one, so a dispersed 40 splits
            // into 30 and 10, leaving 0.7 and 0.9.
            using var unit = new CombatUnit("tank", noStats, ("core", 100f, 0f, 3), ("body", 100f, 0f, 1));
            var system = new CombatDamageSystem(CombatUnit.Contexts);
            var core = unit.parts["core"];
            var body = unit.parts["body"];

            unit.Hit(40f).isDamageDispersed = true;
            Step(system, 1f);
            Assert.Equal(0.7f, core.integrityNormalized.f, 4);
            Assert.Equal(0.9f, body.integrityNormalized.f, 4);

            // With the core gone, the body's quarter is scaled by 2 entries over 1 survivor.
            core.ReplaceIntegrityNormalized(0f);
            unit.Hit(40f).isDamageDispersed = true;
            Step(system, 2f);
            Assert.Equal(0.7f, body.integrityNormalized.f, 4);

            // A targeted hit with no live part in the table hits nothing.
            body.ReplaceIntegrityNormalized(0f);
            var miss = unit.Hit(40f);
            Step(system, 3f);
            Assert.True(miss.isDestroyed);
            // The 60 lost is 30 and 10 from the first hit and 20 from the second, with nothing
            // from this one.
            Assert.Equal(60f, unit.combat.executionHistory.values.lostIntegrity, 3);
        }

        [Fact]
        public void DirectionModifiersTagsNormalizedHitsDelaysAndHeatShapeTheDamageTaken()
        {
            // A res_heat of 0.25 takes a quarter off inflicted heat, as the last check shows; the
            // core has 200 integrity and no barrier.
            using var unit = new CombatUnit("tank", new Dictionary<string, float> { ["res_heat"] = 0.25f }, ("core", 200f, 0f, 1));
            var system = new CombatDamageSystem(CombatUnit.Contexts);
            var core = unit.parts["core"];
            unit.Simulation("heatLevelMaxMultiplier: 2\n");

            // A front modifier of 0 cancels the hit and 0.5 halves it: 50 of 200 lost leaves 0.75.
            unit.combat.AddHitDirectionModifiers(new Dictionary<string, float> { ["front"] = 0f });
            unit.Hit(100f);
            Step(system, 1f);
            Assert.Equal(1f, core.integrityNormalized.f);
            unit.combat.ReplaceHitDirectionModifiers(new Dictionary<string, float> { ["front"] = 0.5f });
            unit.Hit(100f);
            Step(system, 2f);
            Assert.Equal(0.75f, core.integrityNormalized.f, 4);

            // Normalized damage takes that share of the part; a delayed hit waits for its delay.
            var normalized = unit.Hit(0.5f);
            normalized.isInflictedDamageNormalized = true;
            // Removed before the step, so neither the normalized hit made above nor the delayed
            // one is scaled: half the core, 100 of 200, takes 0.75 down to 0.25.
            unit.combat.RemoveHitDirectionModifiers();
            var delayed = unit.Hit(100f);
            delayed.AddDelay(1f);
            Step(system, 3f);
            Assert.Equal(0.25f, core.integrityNormalized.f, 4);
            Assert.False(delayed.isDestroyed);
            delayed.RemoveDelay();
            delayed.isDestroyed = true;

            // Reduced damage keeps one point of integrity; no damage leaves everything as it is.
            unit.combat.AddUnitScenarioTags(new HashSet<string> { "flag_reduced_damage_in" });
            // 500 against the 50 left would wreck the core; the tag leaves 1 of 200, which is
            // 0.005.
            unit.Hit(500f);
            Step(system, 4f);
            Assert.Equal(1f / 200f, core.integrityNormalized.f, 5);
            Assert.False(core.isWrecked);

            unit.combat.AddHeat(10f);
            unit.combat.ReplaceUnitScenarioTags(new HashSet<string> { "flag_no_damage_in" });
            // Under flag_no_damage_in neither damage nor inflicted heat lands, so heat stays at
            // the 10 added before.
            unit.Hit(500f).AddInflictedHeat(40f);
            Step(system, 5f);
            Assert.Equal(10f, unit.combat.heat.f);
            unit.combat.RemoveUnitScenarioTags();
            unit.Hit(0f).AddInflictedHeat(40f);
            Step(system, 6f);
            Assert.Equal(40f, unit.combat.heat.f, 3); // 10 + 40 less the quarter resisted
            Assert.False(core.isWrecked);
        }

        [Fact]
        public void StaggerPastTheUnitStabilityCrashesItAndReplacesItsPlansWithACrash()
        {
            using var unit = new CombatUnit("tank", noStats, ("core", 100f, 0f, 1));
            unit.Simulation("staggerUsed: true\nstaggerLevelMaxMultiplier: 2\n");
            var contexts = CombatUnit.Contexts;
            var pilot = contexts.persistent.CreateEntity();
            unit.persistent.AddEntityLinkPilot(pilot.id.id);
            unit.combat.isCrashable = true;
            unit.combat.AddWeightClassIndex(0);
            // A locked primary-track action from time 3 to 4 is the plan the crash replaces.
            var planned = contexts.action.CreateEntity();
            planned.AddActionOwner(unit.combat.id.id);
            (planned.isOnPrimaryTrack, planned.isLocked) = (true, true);
            planned.AddStartTime(3f);
            planned.AddDuration(1f);
            var system = new CombatDamageSystem(contexts);

            // 2.5 stagger counts as 2 whole staggers against a stability of 3, leaving 1 and no
            // crash.
            unit.Hit(0f).AddInflictedStagger(2.5f);
            Step(system, 1f);
            Assert.Equal(1, PhantomBrigade.CombatUtilities.GetUnitStability(unit.combat)); // 3 less 2 whole staggers
            Assert.False(unit.combat.isCrashing);

            // 2 more exceeds the 1 left, so the unit crashes, no stagger debuff is kept, and the
            // crash is recorded in the execution history.
            unit.Hit(0f).AddInflictedStagger(2f);
            Step(system, 2f);
            Assert.True(unit.combat.isCrashing);
            Assert.False(unit.combat.hasStaggerDebuff);
            Assert.True(unit.combat.executionHistory.flags.hadCrash);
            Assert.True(planned.isDisposed);
            // The crash starts at step time 2 and lasts 2, so it alone covers time 3, where the
            // disposed plan was.
            var crash = Assert.Single(PhantomBrigade.ActionUtility.GetActionsAtTime(unit.combat, 3f, true, true));
            Assert.Equal(("crash", 2f, 2f), (crash.dataKeyAction.s, crash.startTime.f, crash.duration.f));
            Assert.True(crash.isLocked);
            pilot.Destroy();
        }

        [Fact]
        public void LosingItsCriticalPartDestroysAnEnemyUnitAndItsPilotWhileHeatOnlyDisablesIt()
        {
            // The combat mode view as the UI scene holds it, to be told of the loss.
            var ui = new UnityEngine.GameObject("combat ui");
            // Unity defers Awake and OnEnable on an inactive object, so obstructions is set before
            // they run on reactivation.
            ui.SetActive(false);
            ui.AddComponent<CIViewCombatMode>().obstructions = new List<CIObstruction>();
            ui.SetActive(true);
            var contexts = CombatUnit.Contexts;
            // One pass per damage kind: plain damage wrecks the unit and kills the pilot, while
            // heat damage only disables the unit, ejects the pilot and starts venting.
            foreach (bool heat in new[] { false, true })
            {
                using var unit = new CombatUnit("tank", noStats, ("core", 100f, 0f, 1), ("body", 100f, 0f, 0));
                unit.persistent.dataLinkUnitBlueprint.data.sockets["core"].critical = true;
                unit.persistent.AddFaction("Invaders");
                unit.combat.isCrashable = true;
                var pilot = contexts.persistent.CreateEntity();
                unit.persistent.AddEntityLinkPilot(pilot.id.id);
                pilot.AddEntityLinkPersistentParent(unit.persistent.id.id);
                // Reset on each pass so each destruction counts from 0 to 1.
                contexts.combat.ReplaceTotalEnemiesDestroyedThisTurn(0);

                // 100 damage exactly uses up the critical core's 100 integrity; the body, with no
                // hit-table weight, is wrecked only in the plain pass, along with the unit.
                unit.Hit(100f).isDamageHeat = heat;
                Step(new CombatDamageSystem(contexts), 1f);
                Assert.True(unit.parts["core"].isWrecked);
                Assert.False(unit.persistent.isFunctional);
                Assert.Equal(1, contexts.combat.totalEnemiesDestroyedThisTurn.i);
                Assert.Equal(!heat, unit.persistent.isWrecked);
                Assert.Equal(!heat, unit.parts["body"].isWrecked);
                Assert.Equal(!heat, unit.combat.isCrashing);
                Assert.Equal(!heat, pilot.isDeceased);
                Assert.Equal(heat, pilot.isEjected);
                Assert.Equal(heat, unit.combat.isEmergencyVenting);
                pilot.Destroy();
            }
            UnityEngine.Object.DestroyImmediate(ui);
            CIViewCombatMode.ins = null;
        }

        [Fact]
        public void AShotIntoTheGroundEndsThereUnlessItsHitResponseKeepsItThroughEnvironmentHits()
        {
            var contexts = CombatUnit.Contexts;
            var database = AreaTilesetHelper.database;
            // The tileset database is swapped for one holding only an empty terrain tileset, and
            // is put back at the end.
            AreaTilesetHelper.database = new AreaTilesetDatabase { tilesetTerrain = new AreaTileset() };
            var scene = new GameObject("cd_scene").AddComponent<CombatSceneHelper>();
            scene.terrain = new GameObject("cd_terrain").AddComponent<CombatSceneTerrain>();
            scene.terrain.meshCollider = scene.terrain.gameObject.AddComponent<MeshCollider>();
            scene.terrain.gameObject.layer = LayerMasks.environmentLayerID;
            var system = new CombatCollisionSystem(contexts);
            // Each shot is a projectile one unit up facing down, plus a separate collision entity,
            // entering now, whose source is the projectile and whose other side is the terrain.
            CombatEntity Shot(bool envHitDestruction)
            {
                var projectile = contexts.combat.CreateEntity();
                projectile.AddDataLinkSubsystemProjectile(new DataBlockSubsystemProjectile_V2 { hitResponse = new DataBlockProjectileHitResponse { envHitDestruction = envHitDestruction } });
                projectile.AddFacing(Vector3.down);
                projectile.AddPosition(Vector3.up);
                var hit = contexts.combat.CreateEntity();
                hit.CollisionEnter = true;
                hit.AddCollisionSource(projectile.id.id);
                hit.AddCollisionOther(scene.terrain.transform);
                hit.AddCollisionRelativeVelocity(Vector3.down);
                hit.AddCollisionContactPoint(Vector3.zero, Vector3.up);
                return projectile;
            }
            var ended = Shot(true);
            var kept = Shot(false);

            // One execute handles both collisions: envHitDestruction true gives the projectile a
            // destruction position, while false leaves it neither ended nor destroyed.
            system.Execute();
            Assert.True(ended.hasProjectileDestructionPosition);
            Assert.False(kept.hasProjectileDestructionPosition || kept.isDestroyed);
            system.Deactivate();
            ended.Destroy();
            kept.Destroy();
            Object.DestroyImmediate(scene.gameObject);
            Object.DestroyImmediate(scene.terrain.gameObject);
            AreaTilesetHelper.database = database;
        }
    }
}
