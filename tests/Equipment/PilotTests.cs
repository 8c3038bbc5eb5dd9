/*
 * Covers the pilot lifecycle: seating a new pilot in a unit, clearing dead or mismatched pilots
 * out of unit seats before a briefing, and overworld healing that depends on base supplies.
 * Seating is a two-way link, made of the unit's entityLinkPilot and the pilot's persistent parent,
 * and the tests check both sides.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Equipment
{
    [Collection("Equipment")]
    public class PilotTests
    {
        private readonly Contexts contexts = FreshContexts();

        [Fact]
        public void ANewPilotIsSeatedHealthyInItsUnitWhichTakesItsFaction()
        {
            MechLibrary();
            var unit = Mech("eq_seat", "eq_frame_light", "eq_frame_light");

            var pilot = UnitUtilities.CreatePilotEntity(false, "Player", "eq_pilot", unit);

            Assert.True(pilot.isPilotTag);
            Assert.Equal(pilot.id.id, unit.entityLinkPilot.persistentID);
            Assert.Equal(unit.id.id, pilot.entityLinkPersistentParent.persistentID);
            Assert.Equal("Player", unit.faction.s);
            // Full default health (100), concussed 20 below it.
            Assert.Equal((100f, 100f, 80f), (pilot.pilotStats.healthLimit, pilot.pilotHealth.f, pilot.pilotConcussionInputs.concussionThreshold));
            // Reusing the name eq_pilot yields null. The healing test creates pilots without a
            // unit, so the missing unit is not what makes this null.
            Assert.Null(UnitUtilities.CreatePilotEntity(false, "Player", "eq_pilot"));
        }

        [Fact]
        public void BeforeABriefingDeadOrStrayPilotsLeaveTheirSeatsForTheBase()
        {
            MechLibrary();
            var playerBase = PlayerBase(contexts);
            var units = new[] { Mech("eq_a", "eq_frame_light", "eq_frame_light"), Mech("eq_b", "eq_frame_light", "eq_frame_light"), Mech("eq_c", "eq_frame_light", "eq_frame_light") };
            var fit = UnitUtilities.CreatePilotEntity(false, "Player", "eq_fit", units[0]);
            var dead = UnitUtilities.CreatePilotEntity(false, "Player", "eq_dead", units[1]);
            dead.isDeceased = true;
            var stray = UnitUtilities.CreatePilotEntity(false, "Player", "eq_stray", units[2]);
            // The stray's parent now points at units[0] while units[2] still lists it as its
            // pilot, and the validation resolves this mismatch.
            stray.ReplaceEntityLinkPersistentParent(units[0].id.id);

            // Afterwards only the fit pilot keeps its seat; the dead and stray pilots are unlinked
            // from their units and re-parented to the base.
            UnitUtilities.ValidatePilotsBeforeBriefing();

            Assert.Equal(fit.id.id, units[0].entityLinkPilot.persistentID);
            Assert.False(units[1].hasEntityLinkPilot || units[2].hasEntityLinkPilot);
            Assert.Equal(playerBase.id.id, dead.entityLinkPersistentParent.persistentID);
            Assert.Equal(playerBase.id.id, stray.entityLinkPersistentParent.persistentID);
        }

        [Fact]
        public void WoundedLivingPilotsHealOverTimeWhileTheBaseHasSupplies()
        {
            Simulation();
            // This test defines its own supplies resource, the one added to the base before
            // healing resumes.
            Write("resource", "supplies", "constantLimit: {f: 1000}\n");
            DataMultiLinker<DataContainerResource>.LoadData();
            var playerBase = PlayerBase(contexts);
            var wounded = UnitUtilities.CreatePilotEntity(false, "Player", "eq_wounded");
            var dead = UnitUtilities.CreatePilotEntity(false, "Player", "eq_fallen");
            wounded.ReplacePilotHealth(50f);
            dead.ReplacePilotHealth(30f);
            dead.isDeceased = true;
            var healing = new PhantomBrigade.Overworld.Systems.OverworldPilotHealthRecoverySystem(contexts);
            // Each execution covers a step of 5 in simulation time.
            contexts.overworld.ReplaceSimulationDeltaTime(5f);

            contexts.overworld.ReplaceSimulationTime(5f);
            healing.Execute();
            // With no supplies in the base, the wounded pilot stays at 50.
            Assert.Equal(50f, wounded.pilotHealth.f);

            EquipmentUtility.ModifyResourceInInventory(playerBase, "supplies", 10f);
            contexts.overworld.ReplaceSimulationTime(10f);
            healing.Execute();
            // With 10 supplies available, one step heals from 50 to 60 and the concussion origin
            // follows the new health, while the deceased pilot stays at 30.
            Assert.Equal(60f, wounded.pilotHealth.f);
            Assert.Equal(60f, wounded.pilotConcussionInputs.healthOrigin);
            Assert.Equal(30f, dead.pilotHealth.f);
        }
    }
}
