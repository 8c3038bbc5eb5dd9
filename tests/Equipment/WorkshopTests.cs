/*
 * Tests the workshop build flow against a small project written to config. The config has a
 * supplies resource, a build action, two speed variants, and a rifle project that costs one charge
 * and 30 supplies. Before each test, the constructor rebuilds the contexts, writes and loads the
 * configs, and gives the base 50 supplies and one rifle charge. The tests start builds through
 * WorkshopUtility and check three things: the costs taken from the base's inventory, the buildable
 * count across variants, and that a cancelled build returns its costs once the termination system
 * runs.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Equipment
{
    /// <summary>
    /// Tests in the same xUnit collection don't run in parallel, which the shared contexts and
    /// config folders need.
    /// </summary>
    [Collection("Equipment")]
    public class WorkshopTests
    {
        private readonly PersistentEntity playerBase;

        public WorkshopTests()
        {
            // xUnit builds a new instance for each test, so every test starts from fresh contexts
            // and this base.
            playerBase = PlayerBase(FreshContexts());
            Write("resource", "eq_supplies", "constantLimit: {f: 1000}\n");
            Write("overworld_action", "workshop_build", "time: {duration: 10}\n");
            // eq_rushed halves the duration and multiplies the supplies cost by 1.5. eq_steady
            // changes nothing, so it costs the project's base 30.
            Write("workshop_variants", "eq_speeds", "variants:\n  eq_rushed: {durationMultiplier: {f: 0.5}, inputResourceMultipliers: {eq_supplies: 1.5}}\n  eq_steady: {}\n");
            // The project needs one charge and 30 supplies, lasts 24, and takes its primary
            // variants from eq_speeds.
            Write("workshop_project", "eq_rifle", "duration: 24\ninputCharges: 1\ninputResources: [{key: eq_supplies, amount: 30}]\n" +
                "variantLinkPrimary: {key: eq_speeds}\nvariantLinkSecondary: {key: ''}\n");
            DataMultiLinker<DataContainerResource>.LoadData();
            DataMultiLinker<DataContainerOverworldAction>.LoadData();
            DataMultiLinker<DataContainerWorkshopVariants>.LoadData();
            DataMultiLinker<DataContainerWorkshopProject>.LoadData();
            // 50 supplies cover either variant: 30 for steady, 30 × 1.5 = 45 for rushed.
            EquipmentUtility.SetResourceInInventory(playerBase, "eq_supplies", 50f);
            EquipmentUtility.ModifyChargesInInventory(playerBase, "eq_rifle", 1);
        }

        [Fact]
        public void StartingAProjectTakesItsVariantCostsAndStartsTheBuild()
        {
            var project = DataMultiLinkerWorkshopProject.GetEntry("eq_rifle");
            Assert.True(WorkshopUtility.IsProjectBuildable(project, "eq_rushed", null, null));

            var action = WorkshopUtility.StartProjectBuild(project, "eq_rushed", null);

            Assert.Equal("eq_rifle", action.payloadWorkshopProject.projectKey);
            Assert.Equal("eq_rushed", action.payloadWorkshopProject.variantPrimaryKey);
            // The project's 24 times the rushed multiplier 0.5 gives 12. 50 minus 45 leaves 5
            // supplies.
            Assert.Equal(12f, action.duration.f, 3);
            Assert.Equal(5f, EquipmentUtility.GetResourceInInventory(playerBase, "eq_supplies"), 3);
            Assert.Equal(0, playerBase.inventoryWorkshopCharges.s["eq_rifle"]);
            // With 5 supplies and no charge left, even the steady build, at 30, is out of reach.
            Assert.False(WorkshopUtility.IsProjectBuildable(project, "eq_steady", null, null));

            // What the workshop makes comes out at the workshop's level.
            Contexts.sharedInstance.persistent.ReplaceWorkshopLevel(3);
            Assert.Equal(3, WorkshopUtility.GetWorkshopOutputLevel());
        }

        [Fact]
        public void ABuildNeedsAKnownVariantTheChargesAndTheResources()
        {
            var project = DataMultiLinkerWorkshopProject.GetEntry("eq_rifle");
            Assert.False(WorkshopUtility.IsProjectBuildable(project, null, null, null));
            Assert.False(WorkshopUtility.IsProjectBuildable(project, "eq_missing", null, null));

            // 40 supplies pay for the steady build (30) but not the rushed one (30 * 1.5).
            EquipmentUtility.SetResourceInInventory(playerBase, "eq_supplies", 40f);
            WorkshopUtility.GetProjectStats(project, out int buildable, out int combinations);
            // There are two combinations, one per primary variant. Only steady (30 ≤ 40) is
            // buildable; rushed needs 45.
            Assert.Equal((1, 2), (buildable, combinations));

            // Without a charge nothing is buildable, even though 40 supplies still cover steady.
            EquipmentUtility.ModifyChargesInInventory(playerBase, "eq_rifle", -1);
            WorkshopUtility.GetProjectStats(project, out buildable, out _);
            Assert.Equal(0, buildable);
        }

        [Fact]
        public void ACancelledBuildGivesItsCostsBack()
        {
            // The build action is rewritten and reloaded so that it refunds on cancellation.
            Write("overworld_action", "workshop_build", "time: {duration: 10}\nrefundOnCancellation: true\n");
            DataMultiLinker<DataContainerOverworldAction>.LoadData();
            var termination = new PhantomBrigade.Overworld.Systems.OverworldActionTerminationSystem(Contexts.sharedInstance);

            var action = WorkshopUtility.StartProjectBuild(DataMultiLinkerWorkshopProject.GetEntry("eq_rifle"), "eq_steady", null);
            // 50 minus the steady cost of 30.
            Assert.Equal(20f, EquipmentUtility.GetResourceInInventory(playerBase, "eq_supplies"));
            action.isCancelled = true;
            // The termination system then runs once with the action marked both cancelled and
            // destroyed; the refund shows on the base afterwards.
            action.isDestroyed = true;
            termination.Execute();

            Assert.Equal(50f, EquipmentUtility.GetResourceInInventory(playerBase, "eq_supplies"));
            Assert.Equal(1, playerBase.inventoryWorkshopCharges.s["eq_rifle"]);
        }
    }
}
