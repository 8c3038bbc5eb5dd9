/*
 * Exercises how equipment inventories move, salvage and cap their contents. It covers parts and
 * resources going from a salvage inventory to the player base, salvage picks paid from a budget,
 * battle rewards turned into inventory contents, base upgrades that raise a resource cap, and
 * resource limits and locks. Each test builds entities in its own contexts, writes definition text
 * through the shared EquipmentData helpers and loads it with DataMultiLinker before calling
 * EquipmentUtility. The constructor's two resources are the ones most tests count: eq_supplies
 * with a limit of 1000, and eq_scrap with a limit of 100 and a mass conversion.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Equipment
{
    /// <summary>
    /// Sharing the Equipment collection stops xUnit from running these classes in parallel with the
    /// other equipment tests, which load definitions into the same static linkers.
    /// </summary>
    [Collection("Equipment")]
    public class InventoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from its own fresh
        /// contexts.
        /// </summary>
        private readonly Contexts contexts = FreshContexts();

        public InventoryTests()
        {
            Write("resource", "eq_supplies", "constantLimit: {f: 1000}\n");
            Write("resource", "eq_scrap", "constantLimit: {f: 100}\nstatConversions: {eq_mass: 0.5}\n");
            // Loaded after both Writes; the salvage tests depend on eq_scrap's cap of 100 and its
            // 0.5 conversion from eq_mass.
            DataMultiLinker<DataContainerResource>.LoadData();
        }

        [Fact]
        public void AFullInventoryTransferHandsOnSalvageablePartsAndResourcesAndScrapsTheRest()
        {
            MechLibrary();
            var playerBase = PlayerBase(contexts);
            var salvage = contexts.persistent.CreateEntity();
            salvage.AddNameInternal("eq_salvage");
            salvage.isEquipmentInventory = true;
            var wreck = Mech("eq_wreck", "eq_frame_light", "eq_frame_heavy");
            // The wreck is marked salvageable and parented to the salvage inventory, so the
            // transfer reaches its parts.
            wreck.isUnitSalvageable = true;
            wreck.ReplaceEntityLinkPersistentParent(salvage.id.id);
            var torso = wreck.GetPartInUnit("eq_torso");
            var arm = wreck.GetPartInUnit("eq_arm");
            // Only the torso is marked salvageable; the arm stays unmarked to show what happens to
            // a part that isn't.
            torso.isSalvageable = true;
            var loose = UnitUtilities.CreatePartEntityFromPreset("eq_arm_basic", 1f, 1f, 1, 1);
            EquipmentUtility.AttachPartToInventory(loose, salvage);
            EquipmentUtility.ModifyResourceInInventory(salvage, "eq_supplies", 40f);

            EquipmentUtility.TransferFullInventory(salvage, playerBase, true);

            // Sorting by id keeps the comparison independent of inventory order. The salvageable
            // torso and the loose arm reach the base, and the torso keeps its single subsystem;
            // the unmarked arm, its subsystem and the wreck are destroyed.
            Assert.Equal(new[] { torso, loose }, Sorted(playerBase.GetPartsInInventory()));
            Assert.True(torso.isInventoryAddition);
            Assert.Single(EquipmentUtility.GetSubsystemsInPart(torso));
            Assert.True(arm.isDestroyed && wreck.isDestroyed);
            Assert.True(Assert.Single(EquipmentUtility.GetSubsystemsInPart(arm)).isDestroyed);
            // The 40 supplies move in full, and the salvage inventory loses its resources
            // component entirely.
            Assert.Equal(40f, EquipmentUtility.GetResourceInInventory(playerBase, "eq_supplies"));
            Assert.False(salvage.hasInventoryResources);
        }

        [Fact]
        public void SalvagePickedWithinBudgetIsRepairedOrDismantledAndOverBudgetNothingMoves()
        {
            MechLibrary();
            Simulation();
            var playerBase = PlayerBase(contexts);
            var host = contexts.persistent.CreateEntity();
            host.isEquipmentInventory = true;
            (EquipmentEntity torso, EquipmentEntity arm) Enemy(string name)
            {
                // Each call builds a new enemy mech with a wrecked torso at 20% integrity,
                // selected to be taken (selection false), and an arm selected to be dismantled
                // (selection true).
                var enemy = Mech(name, "eq_frame_light", "eq_frame_heavy");
                enemy.ReplaceFaction("Invaders");
                enemy.isCombatParticipant = true;
                var torso = enemy.GetPartInUnit("eq_torso");
                var arm = enemy.GetPartInUnit("eq_arm");
                torso.isSalvageable = arm.isSalvageable = torso.isWrecked = true;
                torso.ReplaceIntegrityNormalized(0.2f);
                torso.ReplaceSalvageSelection(false);
                arm.ReplaceSalvageSelection(true);
                return (torso, arm);
            }

            // Taking a damaged torso (4) and dismantling an arm (2) costs 6.
            var first = Enemy("eq_enemy_a");
            // A budget of 5 is one short of the cost of 6, so nothing happens: no parts, no
            // resources, and the arm is not destroyed.
            EquipmentUtility.ProcessSalvageSelections(host, playerBase, 5, true);
            Assert.Empty(playerBase.GetPartsInInventory());
            Assert.False(first.arm.isDestroyed || playerBase.hasInventoryResources);

            // Taking the first enemy's unit out of combat keeps its still-pending selections out
            // of the second pass, whose budget of 6 covers one enemy.
            EquipmentUtility.GetPartParentUnit(first.torso).isCombatParticipant = false;
            var (torso, arm) = Enemy("eq_enemy_b");
            EquipmentUtility.ProcessSalvageSelections(host, playerBase, 6, true);
            Assert.Same(torso, Assert.Single(playerBase.GetPartsInInventory()));
            // The taken torso comes back repaired: no longer wrecked, integrity back to 1, and
            // flagged as an inventory addition.
            Assert.True(!torso.isWrecked && torso.integrityNormalized.f == 1f && torso.isInventoryAddition);
            Assert.True(arm.isDestroyed);
            Assert.Equal(20f, EquipmentUtility.GetResourceInInventory(playerBase, "eq_supplies"));
            // Dismantling the arm yields 12.5 scrap. Its heavy frame carries 25 of the mech's 35
            // mass, since the light-framed torso has 10 as UnitStatTests shows, and scrap converts
            // eq_mass at 0.5.
            Assert.Equal(12.5f, EquipmentUtility.GetResourceInInventory(playerBase, "eq_scrap"));
        }

        [Fact]
        public void BattleRewardsPickedByTagsBecomeResourcesChargesPartsAndSubsystems()
        {
            MechLibrary();
            // eq_gun names eq_mount as its hardpoint, so that hardpoint is written and loaded
            // before the subsystems.
            Write("subsystem_hardpoint", "eq_mount", "exposed: true\neditable: true\n");
            Write("subsystem", "eq_gun", "hardpoints: [eq_mount]\ntags: [eq_gun]\n");
            Write("workshop_project", "eq_cannon", "tags: [eq_weapon]\n");
            DataMultiLinker<DataContainerSubsystemHardpoint>.LoadData();
            DataMultiLinker<DataContainerSubsystem>.LoadData();
            DataMultiLinker<DataContainerWorkshopProject>.LoadData();
            PlayerBase(contexts);
            var salvage = contexts.persistent.CreateEntity();
            salvage.isEquipmentInventory = true;
            var rewards = new DataBlockOverworldEntityRewardBlock
            {
                resources = new SortedDictionary<string, DataBlockVirtualResource> { { "eq_supplies", new DataBlockVirtualResource { amountMin = 7 } } },
                projects = new List<DataBlockVirtualWorkshopProject> { new DataBlockVirtualWorkshopProject { tagsUsed = true, tags = Tags("eq_weapon") } },
                parts = new List<DataBlockVirtualParts> { new DataBlockVirtualParts { tags = Tags("eq_armored"), countMin = 2, levelMin = 3 } },
                subsystems = new List<DataBlockVirtualSubsystems> { new DataBlockVirtualSubsystems { tags = Tags("eq_gun") } }
            };

            // Traced against the block: amountMin 7 gives 7 supplies, and the eq_weapon project
            // tag picks eq_cannon as one workshop charge. The eq_armored part tag yields two
            // eq_torso_armored parts at level 3, and the eq_gun tag yields one eq_gun subsystem.
            EquipmentUtility.PrepareRewardsForSalvage(rewards, salvage, false, null);

            Assert.Equal(7f, EquipmentUtility.GetResourceInInventory(salvage, "eq_supplies"));
            Assert.Equal(1, salvage.inventoryWorkshopCharges.s["eq_cannon"]);
            var parts = Sorted(salvage.GetPartsInInventory());
            Assert.Equal(2, parts.Length);
            Assert.All(parts, p => Assert.Equal(("eq_torso_armored", 3), (p.dataKeyPartPreset.s, p.level.i)));
            Assert.Equal("eq_gun", Assert.Single(salvage.GetSubsystemsInInventory()).dataKeySubsystem.s);
        }

        [Fact]
        public void BaseUpgradesRaiseTheBaseStatThatCapsAResource()
        {
            // The storage stat starts at 50 and is bounded at 120; each eq_silo adds 20, and a
            // second instance doubles the total.
            Write("base_stat", "eq_storage", "valueStart: 50\nmax: {f: 120}\n");
            Write("base_part", "eq_silo", "limit: 2\neffect: {stats: [{key: eq_storage, modifier: Offset, value: 20}]}\n" +
                "effectPerInstance:\n  2: {stats: [{key: eq_storage, modifier: Multiply, value: 2}]}\n");
            // eq_ore has no constant limit; its cap is read from the eq_storage base stat.
            Write("resource", "eq_ore", "baseStatLimit: eq_storage\n");
            DataMultiLinker<DataContainerBaseStat>.LoadData();
            DataMultiLinker<DataContainerBasePart>.LoadData();
            DataMultiLinker<DataContainerResource>.LoadData();
            var inventory = contexts.persistent.CreateEntity();

            Assert.True(PhantomBrigade.Overworld.BasePartUtility.TryInstallPart("eq_silo", false, true));
            // 500 ore is clamped to the one-silo cap: 50 at the start plus 20 gives 70.
            EquipmentUtility.ModifyResourceInInventory(inventory, "eq_ore", 500f);
            Assert.Equal(70f, EquipmentUtility.GetResourceInInventory(inventory, "eq_ore"));

            // The second silo adds 20 again, then doubles: 180, held to the stat's 120.
            Assert.True(PhantomBrigade.Overworld.BasePartUtility.TryInstallPart("eq_silo", false, true));
            EquipmentUtility.ModifyResourceInInventory(inventory, "eq_ore", 500f);
            Assert.Equal(120f, EquipmentUtility.GetResourceInInventory(inventory, "eq_ore"));
            // eq_silo's limit of 2 refuses a third install.
            Assert.False(PhantomBrigade.Overworld.BasePartUtility.TryInstallPart("eq_silo", false, true));
        }

        /// <summary>
        /// Builds a one-tag set in the shape the reward blocks take.
        /// </summary>
        private static SortedDictionary<string, bool> Tags(string tag) => new SortedDictionary<string, bool> { { tag, true } };

        [Fact]
        public void ResourcesStayWithinTheirLimitsVanishAtZeroAndLockedOnesDoNotFall()
        {
            var inventory = contexts.persistent.CreateEntity();
            // 150 scrap is held to its constant limit of 100.
            EquipmentUtility.ModifyResourceInInventory(inventory, "eq_scrap", 150f);
            Assert.Equal(100f, EquipmentUtility.GetResourceInInventory(inventory, "eq_scrap"));
            // A resource with no definition is not stored, so the inventory still holds only
            // scrap.
            EquipmentUtility.ModifyResourceInInventory(inventory, "eq_unknown", 5f);
            Assert.Single(inventory.inventoryResources.s);

            // The lock is toggled by key rather than per inventory. It is toggled back in finally
            // so that a failed assertion cannot leave eq_scrap locked for later tests.
            EquipmentUtility.ToggleResourceLock("eq_scrap");
            try
            {
                EquipmentUtility.ModifyResourceInInventory(inventory, "eq_scrap", -30f);
                EquipmentUtility.SetResourceInInventory(inventory, "eq_scrap", 10f);
                // While locked, neither subtracting 30 nor setting the stock to 10 lowers it from
                // 100.
                Assert.Equal(100f, EquipmentUtility.GetResourceInInventory(inventory, "eq_scrap"));
            }
            finally
            {
                EquipmentUtility.ToggleResourceLock("eq_scrap");
            }

            // Taking 130 from 100 empties the scrap, and with no resource left the inventory loses
            // its resources component.
            EquipmentUtility.ModifyResourceInInventory(inventory, "eq_scrap", -130f);
            Assert.False(inventory.hasInventoryResources);
        }

        /// <summary>
        /// Orders parts by entity id so that assertions can compare arrays whatever order the
        /// inventory lookups return.
        /// </summary>
        private static EquipmentEntity[] Sorted(IEnumerable<EquipmentEntity> parts)
        {
            var list = new List<EquipmentEntity>(parts);
            list.Sort((a, b) => a.id.id.CompareTo(b.id.id));
            return list.ToArray();
        }
    }
}
