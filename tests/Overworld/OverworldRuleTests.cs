/*
 * Checks overworld rules against a campaign built by Campaign: pilot transfer from a target,
 * console event entry with its checks, actors and entry history, escalation levels and their
 * combat block, timed event evaluation, contact events in interaction range, and target checks on
 * tags and hostility. Tests that need YAML data write and load it before Campaign.Start, then
 * drive the console, a system or a utility and read back the resulting components. Combat
 * modifiers and the over-time event chances are reset at the end of the tests that set them.
 */
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using Xunit;

namespace Tests.Overworld
{
    [Collection("Overworld")]
    public class OverworldRuleTests
    {
        /// <summary>
        /// Parents a new Phantoms pilot to the given entity through the persistent parent link, the
        /// same link the assertions read back.
        /// </summary>
        private static PersistentEntity Pilot(PersistentEntity parent, string name)
        {
            var pilot = UnitUtilities.CreatePilotEntity(false, "Phantoms", name);
            pilot.ReplaceEntityLinkPersistentParent(parent.id.id);
            return pilot;
        }

        [Fact]
        public void LivingPilotsOfATargetMoveToThePlayerBase()
        {
            var playerBase = Campaign.Start();
            var target = Campaign.Site("prison", "Invaders");
            var freed = Pilot(target, "pilot_freed");
            var ejected = Pilot(target, "pilot_ejected");
            ejected.isEjected = true;
            var dead = Pilot(target, "pilot_dead");
            dead.isDeceased = true;
            var unit = Contexts.sharedInstance.persistent.CreateEntity();
            unit.ReplaceEntityLinkPersistentParent(target.id.id);
            // The base is expected to receive four pilots: the freed and ejected ones plus two
            // more, which matches this group's countMin of 2. The dead pilot and the non-pilot
            // unit stay with the target.
            target.ReplaceVirtualPilotGroup(new List<DataBlockVirtualPilots> { new DataBlockVirtualPilots { countMin = 2 } });

            OverworldIndirectFunctions.TransferPilotsFromTarget(target.GetLinkedOverworldEntity());

            var moved = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(playerBase.id.id);
            Assert.Equal(4, moved.Count);
            Assert.All(moved, x => Assert.True(x.isPilotTag));
            Assert.Contains(freed, moved);
            Assert.Contains(ejected, moved);
            Assert.False(ejected.isEjected);
            Assert.Equal(new[] { dead, unit }.OrderBy(x => x.id.id), Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(target.id.id).OrderBy(x => x.id.id));
            Assert.True(Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked);
        }
    
        [Fact]
        public void ConsoleEventEntryChecksTheTargetFillsActorsAndIsNotRepeated()
        {
            // Entry history is kept on the player base, as the history assertion checks. The lead
            // actor is the first of the base's units sorted by name. The start step needs a target
            // tagged type_convoy that holds the convoy_spotted memory.
            Campaign.Config("overworld_event", "convoy_ambush",
                "trackCompletionOnSelf: true\nstepOnStart: start\nactorsUnits:\n  lead: {source: Self, sort: Name, pick: First}\n" +
                "steps:\n  start:\n    check:\n      target:\n        tags: [{tag: type_convoy}]\n        eventMemory: {checks: [{key: convoy_spotted}]}\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            var console = ConsoleCommandTests.Console();
            var playerBase = Campaign.Start();
            // Units are created in reverse name order, so unit_a becoming lead shows that the Name
            // sort decides, not creation order.
            foreach (string name in new[] { "unit_b", "unit_a" })
            {
                var unit = Contexts.sharedInstance.persistent.CreateEntity();
                unit.ReplaceNameInternal(name);
                unit.isUnitTag = true;
                unit.ReplaceEntityLinkPersistentParent(playerBase.id.id);
            }
            var convoy = Campaign.Site("convoy", "Invaders");
            var convoyOverworld = convoy.GetLinkedOverworldEntity();
            convoyOverworld.AddDataLinkOverworldEntityBlueprint(new DataContainerOverworldEntityBlueprint { tagsProcessed = new HashSet<string> { "type_convoy" } });
            var overworld = Contexts.sharedInstance.overworld;
            // The selected entity becomes the event target, as the targetOverworldID assertion
            // confirms.
            overworld.ReplaceSelectedEntity(convoyOverworld.id.id);

            // The convoy has no convoy_spotted memory yet, so the target check fails and no event
            // starts.
            console.InvokeCommand("ow.ow.e convoy_ambush");
            Assert.False(overworld.hasEventInProgress);

            convoy.SetMemoryFloat("convoy_spotted", 1f);
            console.InvokeCommand("ow.ow.e convoy_ambush");
            Assert.Equal(("convoy_ambush", "start", convoyOverworld.id.id), (overworld.eventInProgress.key, overworld.eventInProgress.step, overworld.eventInProgress.targetOverworldID));
            Assert.Equal("unit_a", IDUtility.GetPersistentEntity(overworld.eventInProgressActorUnits.persistentIDs["lead"]).nameInternal.s);
            Assert.True(playerBase.GetLinkedOverworldEntity().IsInEventEntryHistory("convoy_ambush"));

            // Once the key is in the base's entry history, clearing the event in progress does not
            // allow entering it again.
            overworld.RemoveEventInProgress();
            console.InvokeCommand("ow.ow.e convoy_ambush");
            Assert.False(overworld.hasEventInProgress);
        }

        [Fact]
        public void EscalationSetAtTheBaseGivesTheCombatProvinceItsLevelUnlessTheCombatBlocksIt()
        {
            Campaign.Settings("escalation", "escalationThresholds: [10, 30, 60]\n");
            DataLinker<DataContainerSettingsEscalation>.LoadData();
            var console = ConsoleCommandTests.Console();
            // The game state here is basecrawler. The combat site is tied to province_north only
            // through its province of origin, and the province's overworld name is set to match.
            Campaign.Start("basecrawler");
            var province = Campaign.Site("province_north", "Invaders");
            var provinceOverworld = province.GetLinkedOverworldEntity();
            provinceOverworld.ReplaceNameInternal("province_north");
            var site = Campaign.Site("convoy", "Invaders");
            site.ReplaceProvinceOfOrigin("province_north");
            Contexts.sharedInstance.persistent.ReplaceCombatSiteLink(site.id.id);
            var system = new PhantomBrigade.Overworld.Systems.OverworldEscalationLevelSystem(Contexts.sharedInstance);
            // Starts with no combat modifiers, using the same call the test ends with.
            ScenarioUtility.UpdateCombatModifiers(null);

            var levels = new List<(float, int, int)>();
            // Each command is followed by one system pass, and the province must mirror its level
            // into province_auto_escalation_level memory. Each triple is (province escalation,
            // province level, combat target level): sl 2 gives 45 at level 2; set-escalation 500
            // ends at 60, the last threshold, at level 3; sl 0 gives 0.
            foreach (string line in new[] { "ow.sl 2", "ow.set-escalation 500", "ow.sl 0" })
            {
                console.InvokeCommand(line);
                system.Execute();
                Assert.True(province.TryGetMemoryFloat("province_auto_escalation_level", out float remembered));
                Assert.Equal(provinceOverworld.provinceEscalationLevel.level, (int)remembered);
                levels.Add((provinceOverworld.provinceEscalation.escalation, provinceOverworld.provinceEscalationLevel.level, ScenarioUtilityGeneration.GetCombatTargetEscalationLevel()));
            }
            Assert.Equal(new[] { (45f, 2, 2), (60f, 3, 3), (0f, 0, 0) }, levels);

            console.InvokeCommand("ow.sl 3");
            system.Execute();
            // After sl 3, the block_escalation modifier alone drives the combat target level to 0.
            ScenarioUtility.UpdateCombatModifiers(new HashSet<string> { "block_escalation" });
            Assert.Equal(0, ScenarioUtilityGeneration.GetCombatTargetEscalationLevel());
            // Restores the unmodified state the test began with.
            ScenarioUtility.UpdateCombatModifiers(null);
        }

        [Fact]
        public void EventsOverTimeDoNotRepeatOneThatJustHappened()
        {
            // Both events use the Short interval. Long and medium cooldowns are held at 100, while
            // the short cooldown is set to 0 before each forced pass.
            Campaign.Settings("overworld", "evaluateEventsOverTime: true\neventHistorySize: 10\n");
            DataLinker<DataContainerSettingsOverworld>.LoadData();
            Campaign.Config("overworld_event", "patrol_sighted", "priority: 2\nevaluationInterval: Short\nstepOnStart: start\nsteps:\n  start: {}\n");
            Campaign.Config("overworld_event", "supply_drop", "priority: 1\nevaluationInterval: Short\nstepOnStart: start\nsteps:\n  start: {}\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            Campaign.Start().GetLinkedOverworldEntity().ReplaceProvinceResidentStatic("province_north");
            var overworld = Contexts.sharedInstance.overworld;
            overworld.ReplaceEventEvaluationCooldownLong(100f);
            overworld.ReplaceEventEvaluationCooldownMedium(100f);
            overworld.ReplaceSimulationDeltaTime(1f);

            var entered = new List<string>();
            // The first pass is expected to enter patrol_sighted, the one with higher priority.
            // The second enters supply_drop, so the event just entered is not repeated.
            for (int i = 0; i < 2; i++)
            {
                overworld.ReplaceEventEvaluationCooldownShort(0f);
                PhantomBrigade.Overworld.Systems.OverworldEventEvaluationOverTimeSystem.ForceExecute();
                entered.Add(overworld.eventInProgress.key);
                overworld.RemoveEventInProgress();
            }
            Assert.Equal(new[] { "patrol_sighted", "supply_drop" }, entered);
            // chances is static on the system, so clearing it keeps this test's entries out of
            // later tests.
            PhantomBrigade.Overworld.Systems.OverworldEventEvaluationOverTimeSystem.chances.Clear();
        }

        [Fact]
        public void ASiteInInteractionRangeListsTheContactEventsThatQualifyAndEntersOne()
        {
            // The event is in the OnContact evaluation group, and its start step has no checks.
            Campaign.Config("overworld_event", "outpost_hail", "evaluationGroup: OnContact\nstepOnStart: start\nsteps:\n  start: {}\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            Campaign.Start().GetLinkedOverworldEntity().ReplaceProvinceResidentStatic("province_north");
            var site = Campaign.Site("outpost", "Invaders").GetLinkedOverworldEntity();
            // The site starts with an empty list. The refresh flag together with player
            // interaction range is what this system pass acts on.
            site.AddEventsAvailable(new List<string>());
            site.isInPlayerInteractionRange = true;
            var system = new PhantomBrigade.Overworld.Systems.OverworldEventAvailabilityRefreshSystem(Contexts.sharedInstance);

            site.isEventAvailabilityRefresh = true;
            system.Execute();
            Assert.Equal(new[] { "outpost_hail" }, site.eventsAvailable.keys);
            // The single qualifying contact event is also entered, with the site as its target.
            Assert.Equal(("outpost_hail", site.id.id), (Contexts.sharedInstance.overworld.eventInProgress.key, Contexts.sharedInstance.overworld.eventInProgress.targetOverworldID));
        }

        [Fact]
        public void EventTargetChecksFollowTagsHostilityAndTheTargetsPresence()
        {
            Campaign.Start();
            // Site names combine the faction and the tag count, so each call in this test gets a
            // distinct name.
            OverworldEntity Target(string faction, params string[] tags)
            {
                var target = Campaign.Site("site_" + faction + tags.Length, faction).GetLinkedOverworldEntity();
                target.AddDataLinkOverworldEntityBlueprint(new DataContainerOverworldEntityBlueprint { tagsProcessed = new HashSet<string>(tags) });
                return target;
            }
            var baseOverworld = IDUtility.playerBaseOverworld;
            // With RequireOne, the check passes when either subcheck holds: the convoy tag is
            // present, or the escorted tag is absent.
            var anyTag = new DataBlockOverworldEventCheck { target = new DataBlockOverworldEventCheckTarget { tagsMethod = EntityCheckMethod.RequireOne,
                tags = new List<DataBlockOverworldEventSubcheckTag> { new DataBlockOverworldEventSubcheckTag { tag = "convoy" }, new DataBlockOverworldEventSubcheckTag { tag = "escorted", not = true } } } };
            // Tests hostility toward the base, whose faction comes from the squad_mobilebase
            // blueprint as Phantoms.
            var hostile = new DataBlockOverworldEventCheck { target = new DataBlockOverworldEventCheckTarget { faction = new DataBlockOverworldEventSubcheckFaction { hostileCheck = true, hostile = true } } };

            // The convoy tag satisfies the first subcheck, so escorted being present does not
            // matter. With escorted alone, both subchecks fail.
            Assert.True(anyTag.IsPassed(baseOverworld, Target("Invaders", "convoy", "escorted")));
            Assert.False(anyTag.IsPassed(baseOverworld, Target("Invaders", "escorted")));
            Assert.True(hostile.IsPassed(baseOverworld, Target("Invaders")));
            Assert.False(hostile.IsPassed(baseOverworld, Target("Phantoms")));
            // A null target fails by default. Passing false as the third argument lets the check
            // pass without a target.
            Assert.False(hostile.IsPassed(baseOverworld, null));
            Assert.True(hostile.IsPassed(baseOverworld, null, false));
        }
    }
}
