/*
 * Checks how part presets generate subsystems: the default parts built for a unit blueprint, steps
 * chosen by priority and rating checks, matching console text, and a workshop build whose
 * completion delivers the generated part and extra subsystems to the base. The preset YAML puts
 * PartGenStepSubsystem steps on the eq_frame hardpoint, and Frame reads back which subsystem ended
 * up there.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Equipment
{
    [Collection("Equipment")]
    public class PartGenerationTests
    {
        /// <summary>
        /// Runs before every test, since xUnit builds a new instance for each one.
        /// </summary>
        public PartGenerationTests() => FreshContexts();

        /// <summary>
        /// Returns the key of the subsystem on the part's eq_frame hardpoint, which is the
        /// hardpoint the generation steps target.
        /// </summary>
        private static string Frame(EquipmentEntity part) => part.GetSubsystemInPart("eq_frame").dataLinkSubsystem.data.key;

        [Fact]
        public void AUnitsDefaultPartsGetTheSubsystemsTheirPresetStepsPutOnHardpoints()
        {
            MechLibrary();
            // The torso step picks by the eq_heavy tag, while the arm step names eq_frame_light
            // directly.
            Write("part_preset", "eq_gen_torso", "sockets: [eq_torso]\ngenSteps:\n- step: !PartGenStepSubsystem {hardpoint: eq_frame, tags: {eq_heavy: true}}\n");
            Write("part_preset", "eq_gen_arm", "sockets: [eq_arm]\ngenSteps:\n- step: !PartGenStepSubsystem {hardpoint: eq_frame, subsystem: eq_frame_light}\n");
            Write("unit_blueprint", "eq_gen_mech", "sockets:\n  eq_torso: {presetDefault: eq_gen_torso}\n  eq_arm: {presetDefault: eq_gen_arm}\n");
            DataMultiLinker<DataContainerPartPreset>.LoadData();
            DataMultiLinker<DataContainerUnitBlueprint>.LoadData();

            var unit = UnitUtilities.CreatePersistentUnit("eq_gen_unit", "eq_gen_mech", null, "Player", true, 1);

            Assert.Equal("eq_frame_heavy", Frame(unit.GetPartInUnit("eq_torso")));
            Assert.Equal("eq_frame_light", Frame(unit.GetPartInUnit("eq_arm")));
            // Heavy on the torso and light on the arm still sum to 35, the same mass as the mech
            // built the other way round in UnitStatTests.
            Assert.Equal(35f, DataHelperStats.GetCachedStatForUnit("eq_mass", unit));
        }

        /// <summary>
        /// The mech library and a torso preset whose steps, listed out of priority order, put a
        /// light frame on it, replaced by the heavy one from rating 2.
        /// </summary>
        private static void RatedPreset()
        {
            MechLibrary();
            Write("part_preset", "eq_gen_rated", "sockets: [eq_torso]\ngenSteps:\n" +
                "- checks: [!PartGenCheckRating {min: 2}]\n  step: !PartGenStepSubsystem {priority: 1, hardpoint: eq_frame, subsystem: eq_frame_heavy}\n" +
                "- step: !PartGenStepSubsystem {hardpoint: eq_frame, subsystem: eq_frame_light}\n");
            DataMultiLinker<DataContainerPartPreset>.LoadData();
        }

        [Fact]
        public void StepsRunByPriorityWhenTheirRatingChecksPassAndTheConsoleTextMatches()
        {
            RatedPreset();
            var preset = DataMultiLinkerPartPreset.GetEntry("eq_gen_rated");

            // At rating 1 the min-2 check fails, so only the light step runs. At rating 3 both
            // steps run, and the priority-1 heavy step wins.
            Assert.Equal("eq_frame_light", Frame(UnitUtilities.CreatePartEntityFromPreset(preset, 1f, 1f, 1, 1)));
            Assert.Equal("eq_frame_heavy", Frame(UnitUtilities.CreatePartEntityFromPreset(preset, 1f, 1f, 1, 3)));
            // The text generator follows the same rating checks, so only the rating-3 text
            // mentions the heavy frame.
            Assert.Contains("eq_frame_heavy", preset.GenerateToText(3, false));
            Assert.DoesNotContain("eq_frame_heavy", preset.GenerateToText(1, false));
        }

        [Fact]
        public void AFinishedWorkshopBuildYieldsTheProjectsPartAndSubsystemsToTheBase()
        {
            var playerBase = PlayerBase(Contexts.sharedInstance);
            RatedPreset();
            // The built part comes out at level 2, matching this workshop level.
            Contexts.sharedInstance.persistent.ReplaceWorkshopLevel(2);
            Write("overworld_action", "workshop_build", "time: {duration: 10}\nchangesOnCompletion: {functions: [!WorkshopProjectOutput {}]}\n");
            // Project rating 3 passes eq_gen_rated's min-2 check, so the built part carries the
            // heavy frame; the count of 2 becomes two loose subsystems.
            Write("workshop_project", "eq_gen_build", "rating: 3\noutputParts: [{key: eq_gen_rated}]\noutputSubsystems: [{key: eq_frame_light, count: 2}]\n");
            DataMultiLinker<DataContainerOverworldAction>.LoadData();
            DataMultiLinker<DataContainerWorkshopProject>.LoadData();
            var completion = new PhantomBrigade.Overworld.Systems.OverworldActionCompletionEventSystem(Contexts.sharedInstance);

            var action = WorkshopUtility.StartProjectBuild(DataMultiLinkerWorkshopProject.GetEntry("eq_gen_build"), null, null);
            // Starting the build delivers nothing yet.
            Assert.Empty(playerBase.GetPartsInInventory());
            OverworldActionUtility.OnActionCompleted(action);
            // The action is marked complete and then the completion event system is run; the
            // outputs are checked after both steps.
            completion.Execute();

            var part = Assert.Single(playerBase.GetPartsInInventory());
            Assert.Equal((3, 2, "eq_frame_heavy"), (part.rating.i, part.level.i, Frame(part)));
            Assert.Equal(2, playerBase.GetSubsystemsInInventory().Count);
        }
    }
}
