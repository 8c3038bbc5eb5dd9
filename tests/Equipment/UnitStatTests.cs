/*
 * Verifies how unit and part stats are built from subsystems: unit totals as sums over parts, unit
 * bounds and multipliers, derived stats such as speed and effective hp, and bounds taken from
 * other stats. For a single part it also covers per-level increases, adding and multiplying
 * modifiers, inherited subsystems and presets, and visual hardpoints. The last test builds a unit
 * from an inherited preset and checks its parts, rating clamping and pilot. Stats are read through
 * DataHelperStats, with the cache refreshed after changes.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Equipment
{
    [Collection("Equipment")]
    public class UnitStatTests
    {
        public UnitStatTests() => FreshContexts();

        [Fact]
        public void UnitStatsAreTheSumOfItsPartsSubsystems()
        {
            MechLibrary();
            var unit = Mech("eq_unit_sum", "eq_frame_light", "eq_frame_heavy");

            // The light-framed torso alone has mass 10; the unit's 35 also counts the heavy frame
            // on the arm, which has 25.
            Assert.Equal(10f, DataHelperStats.GetCachedStatForPart("eq_mass", unit.GetPartInUnit("eq_torso")));
            Assert.Equal(35f, DataHelperStats.GetCachedStatForUnit("eq_mass", unit));
        }

        [Fact]
        public void DerivedStatsUnitBoundsAndMultipliersActOnTheSummedTotals()
        {
            MechLibrary();
            Simulation();
            // Unit mass is capped at 100, and drv_speed is marked derived, so it comes from the
            // summed totals rather than from any subsystem.
            Write("unit_stat", "mass", "maxInUnit: {f: 100}\n");
            Write("unit_stat", "power", "derived: false\n");
            Write("unit_stat", "drv_speed", "derived: true\n");
            // The reactor supplies power 25 and mass 20; the armor adds 90 mass, enough to push a
            // unit past the mass cap.
            Write("subsystem", "eq_reactor", "hardpoints: [eq_frame]\nstats:\n  power: {value: 25}\n  mass: {value: 20}\n");
            Write("subsystem", "eq_armor", "hardpoints: [eq_frame]\nstats:\n  mass: {value: 90}\n");
            DataMultiLinker<DataContainerUnitStat>.LoadData();
            DataMultiLinker<DataContainerSubsystem>.LoadData();

            // Power 25 lifts 50: mass 20 leaves 30 spare, 10 + 30 * 0.1 speed.
            var light = Mech("eq_light", "eq_reactor", "eq_frame_light");
            Assert.Equal(13f, DataHelperStats.GetCachedStatForUnit("drv_speed", light), 3);

            // Mass 110 is held to 100 before the speed is derived from it: 10 - 50 * 0.1.
            var heavy = Mech("eq_heavy", "eq_reactor", "eq_armor");
            // The sum 20 + 90 = 110 is held to the unit cap of 100.
            Assert.Equal(100f, DataHelperStats.GetCachedStatForUnit("mass", heavy), 3);
            Assert.Equal(5f, DataHelperStats.GetCachedStatForUnit("drv_speed", heavy), 3);

            // The multiplier works on the capped value: 100 * 1.5 = 150 once the cache is
            // refreshed.
            heavy.ReplaceStatMultipliers(new Dictionary<string, float> { { "mass", 1.5f } });
            DataHelperStats.RefreshStatCacheForUnit(heavy);
            Assert.Equal(150f, DataHelperStats.GetCachedStatForUnit("mass", heavy), 3);
            // With the fourth argument set, the lookup returns the 100 from before the multiplier.
            Assert.Equal(100f, DataHelperStats.GetCachedStatForUnit("mass", heavy, false, true), 3);
        }

        [Fact]
        public void EhpAndCrossStatBoundsComeFromTheTotalsBeingBuilt()
        {
            MechLibrary();
            Write("unit_stat", "hp", "derived: false\n");
            Write("unit_stat", "barrier", "derived: false\n");
            Write("unit_stat", "drv_ehp", "derived: true\n");
            Write("unit_stat", "eq_heat_floor", "derived: false\n");
            Write("unit_stat", "eq_heat_cap", "derived: false\n");
            // eq_heat is bounded by the totals of two other stats rather than by fixed numbers.
            Write("unit_stat", "eq_heat", "minFromStat: eq_heat_floor\nmaxFromStat: eq_heat_cap\n");
            // The hull supplies hp 100 and heat 5, along with a floor of 8 and a cap of 20.
            Write("subsystem", "eq_hull", "hardpoints: [eq_frame]\nstats:\n  hp: {value: 100}\n  eq_heat: {value: 5}\n  eq_heat_floor: {value: 8}\n  eq_heat_cap: {value: 20}\n");
            Write("subsystem", "eq_shield", "hardpoints: [eq_frame]\nstats:\n  barrier: {value: 40}\n");
            DataMultiLinker<DataContainerUnitStat>.LoadData();
            DataMultiLinker<DataContainerSubsystem>.LoadData();

            // The shield fitted last counts at once: 100 hp + 40 barrier.
            var unit = Mech("eq_tank", "eq_hull", "eq_shield");
            Assert.Equal(140f, DataHelperStats.GetCachedStatForUnit("drv_ehp", unit), 3);

            // Heat 5 is raised to its floor 8, which the cap 20 leaves as it is.
            Assert.Equal(8f, DataHelperStats.GetCachedStatForUnit("eq_heat", unit), 3);
        }

        [Fact]
        public void ModifiersLevelsInheritanceAndVisualHardpointsShapeAPartStat()
        {
            // Three editable hardpoints hold the core and two modifiers; eq_look is visual only.
            Write("subsystem_hardpoint", "eq_core", "exposed: true\neditable: true\n");
            Write("subsystem_hardpoint", "eq_mod_a", "exposed: true\neditable: true\n");
            Write("subsystem_hardpoint", "eq_mod_b", "exposed: true\neditable: true\n");
            Write("subsystem_hardpoint", "eq_look", "visual: true\n");
            // eq_power rises by 10% of its base for each level above 1 and is capped at 60 within
            // a part.
            Write("unit_stat", "eq_power", "increasePerLevel: {f: 0.1}\nmaxInPart: {f: 60}\n");
            Write("subsystem", "eq_core_base", "hardpoints: [eq_core]\ntags: [eq_core]\nstats:\n  eq_power: {value: 10}\n");
            Write("subsystem", "eq_core_child", "parent: eq_core_base\ntags: [eq_child]\n");
            // targetMode 1 adds the value times the base (0.5 * 10 = 5), and targetMode 2
            // multiplies the sum (by 2).
            Write("subsystem", "eq_booster", "hardpoints: [eq_mod_a]\nstats:\n  eq_power: {value: 0.5, targetMode: 1}\n");
            Write("subsystem", "eq_booster_big", "hardpoints: [eq_mod_a]\nstats:\n  eq_power: {value: 1.5, targetMode: 1}\n");
            Write("subsystem", "eq_amp", "hardpoints: [eq_mod_b]\nstats:\n  eq_power: {value: 2, targetMode: 2}\n");
            Write("subsystem", "eq_paint", "hardpoints: [eq_look]\nstats:\n  eq_power: {value: 1000}\n");
            Write("part_preset", "eq_torso_base", "sockets: [eq_torso]\n");
            // eq_torso_kit declares no sockets of its own; it gets eq_torso from its parent, as
            // the assertion on the part blueprint shows.
            Write("part_preset", "eq_torso_kit", "parents: [{key: eq_torso_base}]\ntags: [eq_kit]\n");
            Simulation();
            DataMultiLinker<DataContainerSubsystemHardpoint>.LoadData();
            DataMultiLinker<DataContainerUnitStat>.LoadData();
            DataMultiLinker<DataContainerSubsystem>.LoadData();
            DataMultiLinker<DataContainerPartPreset>.LoadData();

            // A part as a save restores it: the preset's sockets, the saved hardpoints.
            var preset = DataMultiLinkerPartPreset.GetEntry("eq_torso_kit");
            var part = UnitUtilities.CreatePartEntityBase(preset.key, preset.socketsProcessed,
                new HashSet<string> { "eq_core", "eq_mod_a", "eq_mod_b", "eq_look" }, 1f, 1f, null, null, false, false);
            Assert.Contains("eq_torso", part.partBlueprint.sockets);
            // eq_core_child has no hardpoints of its own, yet it goes on eq_core, which it takes
            // from eq_core_base.
            foreach (var (key, hardpoint) in new[] { ("eq_core_child", "eq_core"), ("eq_booster", "eq_mod_a"), ("eq_amp", "eq_mod_b"), ("eq_paint", "eq_look") })
                EquipmentUtility.AttachSubsystemToPart(UnitUtilities.CreateSubsystemEntity(key), part, hardpoint);
            // Refreshed after attaching and before the cached stat is read.
            DataHelperStats.RefreshStatCacheForPart(part);

            // The child takes its parent's hardpoint and stat; (10 + 10 * 0.5) * 2, the visual paint adds nothing.
            Assert.Equal(30f, DataHelperStats.GetCachedStatForPart("eq_power", part), 3);
            // The part's tag cache holds both the inherited eq_core and the child's own eq_child.
            Assert.Contains("eq_core", part.tagCache.tags);
            Assert.Contains("eq_child", part.tagCache.tags);

            // Level 3 raises the base by 10% a level: (12 + 6) * 2.
            part.ReplaceLevel(3);
            DataHelperStats.RefreshStatCacheForPart(part);
            Assert.Equal(36f, DataHelperStats.GetCachedStatForPart("eq_power", part), 3);

            // Levels beyond the limit count as the limit, and the part bound caps the result.
            part.ReplaceLevel(99);
            // At level 99 the result 57 is (19 + 9.5) * 2. The base reached 19, which is nine 10%
            // steps, so the level counted as 10.
            Assert.Equal(57f, DataHelperStats.GetFinalStatForPart("eq_power", part), 3);
            // With eq_booster_big on eq_mod_a, its 1.5 * 19 alone gives (19 + 28.5) * 2 = 95, well
            // over the part cap, so the result is held at maxInPart 60.
            EquipmentUtility.AttachSubsystemToPart(UnitUtilities.CreateSubsystemEntity("eq_booster_big"), part, "eq_mod_a", true);
            Assert.Equal(60f, DataHelperStats.GetFinalStatForPart("eq_power", part), 3);
        }

        [Fact]
        public void AUnitFromAPresetGetsItsInheritedPartsAtTheClampedRatingAndASeatedPilot()
        {
            MechLibrary();
            // eq_scout clears the arm socket and asks for torso rating 5, and eq_scout_elite
            // inherits both.
            Write("unit_preset", "eq_scout", "blueprint: eq_mech\nparts:\n  eq_arm: {preset: !DataBlockPartSlotResolverClear {}}\n  eq_torso: {rating: {i: 5}}\n");
            Write("unit_preset", "eq_scout_elite", "parents: [eq_scout]\n");
            Write("unit_preset", "eq_brawler", "blueprint: eq_mech\npartTagPreferences:\n  eq_torso: [{tags: {eq_armored: true}}]\n");
            DataMultiLinker<DataContainerUnitPreset>.LoadData();

            // The setup's level 2 becomes the part level.
            var unit = UnitUtilities.CreatePersistentUnitWithPilot(new DataBlockUnitSetup { unitPresetName = "eq_scout_elite", faction = "Player", level = 2 }, false);

            var part = Assert.Single(unit.GetPartsInUnit());
            // Only the torso remains; it takes the eq_torso_basic preset, and its requested rating
            // 5 comes out clamped to 3.
            Assert.Equal(("eq_torso", "eq_torso_basic", 3, 2), (part.partParentUnit.socket, part.dataKeyPartPreset.s, part.rating.i, part.level.i));
            Assert.Equal("eq_scout_elite", unit.dataKeyUnitPreset.s);
            Assert.Equal("Player", unit.faction.s);
            var pilot = PhantomBrigade.IDUtility.GetPersistentEntity(unit.entityLinkPilot.persistentID);
            // The pilot created with the unit shares its Player faction.
            Assert.Equal("Player", pilot.faction.s);

            // A tag preference picks among the presets carrying the tags, the default one left out.
            var brawler = UnitUtilities.CreatePersistentUnit(DataMultiLinker<DataContainerUnitPreset>.GetEntry("eq_brawler"), "eq_brawler_1", 1, null, null, null, -1, false, null);
            Assert.Equal("eq_torso_armored", brawler.GetPartInUnit("eq_torso").dataKeyPartPreset.s);
            // Filtering torso presets by eq_armored on the eq_mech blueprint returns only
            // eq_torso_armored.
            Assert.Equal(new[] { "eq_torso_armored" }, DataHelperUnitEquipment.FilterPartPresetsForSocketGroup("eq_torso",
                new SortedDictionary<string, bool> { { "eq_armored", true } }, "eq_mech", null));
        }
    }
}
