/*
 * Exercises the overworld AI systems one at a time on a small campaign. Start writes settings,
 * blueprints, state machines, behaviour trees and three square provinces, then starts a campaign
 * with the base inside the first province. Each test builds only the systems it needs and places
 * provinces and entities with Province and Spawn. It then calls Tick, which moves simulation time
 * by one second and runs the given systems in order. Asserts read agent states, blackboards,
 * spawned squads and destroyed flags. Dispose removes the province configs so that later tests in
 * the collection see none.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;
using Xunit;

namespace Tests.Overworld
{
    /// <summary>
    /// The collection keeps these tests from running in parallel with each other over the shared
    /// contexts and config folders.
    /// </summary>
    [Collection("Overworld")]
    public class AITests : System.IDisposable
    {
        /// <summary>
        /// {0} is the initial state's name and {1} the already indented YAML list of states.
        /// </summary>
        private const string Fsm = "stateMachine:\n  initialState: {0}\n  states:\n{1}";

        /// <summary>
        /// Writes the AI data (settings, blueprints, state machines, patrol and convoy trees, square
        /// provinces of side 100 centred at x = 0, 100, 200) and starts a campaign whose base is at
        /// (0, 0, -40).
        /// </summary>
        private static PersistentEntity Start(string settings = "")
        {
            // Caller settings are appended after these lines. The response range of 60, the patrol
            // quota of 1 and the reinforcement cooldown of 30 are the values the tests below
            // measure against.
            Campaign.Settings("overworld", "aiMaxUnitResponseRange: 60\naiInvestigationEnabled: true\naiConvoyRedirect: true\n" +
                "aiConvoyReassignmentDestinationTags: [aiw_depot]\naiPatrolRework: true\naiPatrolQuotasPerEscalation: [1]\n" +
                "aiConvoyRework: true\naiConvoyReworkSharedTags: {aiw_convoy: true}\naiConvoyTargetPopulation: 1\naiReinforcementCooldown: 30\n" + settings);
            DataLinker<DataContainerSettingsOverworld>.LoadData();
            Campaign.Config("overworld_entity_blueprint", "aiw_depot", "core: {faction: Invaders}\ntags: [aiw_depot]\n");
            Campaign.Config("overworld_entity_blueprint", "aiw_outpost", "core: {faction: Phantoms}\ntags: [aiw_outpost]\n");
            // Detection adds 0.5 per ping at a one-second interval, so a patrol in its vision of
            // 20 needs two ticks to reach 1: Hinted after the first, Detected after the second.
            Campaign.Config("overworld_entity_blueprint", "aiw_patrol", "core: {faction: Invaders}\ntags: [aiw_patrol]\nmovement: {speed: 10}\n" +
                "ai: {isAggressive: true}\nranges: {vision: 20}\ndetection: {pingInterval: 1, detectionIncrementMin: 0.5, detectionIncrementMax: 0.5}\n");
            Campaign.Config("overworld_entity_blueprint", "aiw_convoy", "core: {faction: Invaders}\ntags: [aiw_convoy]\nmovement: {speed: 5}\nai: {}\n");
            Campaign.Config("overworld_state_machine", "static_site", string.Format(Fsm, "idle", "  - name: idle\n"));
            Campaign.Config("overworld_state_machine", "convoy", string.Format(Fsm, "travel", "  - {name: travel, linkedData: {order: deliver_cargo}}\n"));
            // The patrol machine starts in patrolling and leaves it on three messages. The chase
            // sets a speed target of 1.5 and queues timer_done after 3 seconds. Either timer_done
            // or player_lost returns the agent to patrolling.
            Campaign.Config("overworld_state_machine", "patrol", string.Format(Fsm, "patrolling",
                "  - name: patrolling\n    linkedData: {order: simple_patrol}\n" +
                "    transitions: [{Item1: player_detected, Item2: chasing}, {Item1: call_for_help, Item2: responding}, {Item1: undefended_site, Item2: assaulting}]\n" +
                "  - name: chasing\n    linkedData: {order: attack_player, speedMultiplierTarget: 1.5, entryCommands: [!TimedMessage {timerDone: timer_done, aiPursuitTimeLimit: 3}]}\n" +
                "    transitions: [{Item1: player_lost, Item2: patrolling}, {Item1: timer_done, Item2: patrolling}]\n" +
                "  - {name: responding, linkedData: {order: respond_to_call_for_help}}\n  - {name: assaulting, linkedData: {order: assault_site}}\n"));
            // Repeats without end: pick a destination around patrol_origin, then move to it.
            Campaign.Config("overworld_behavior_tree", "simple_patrol", "behaviorTree:\n  m_treeRoot: !PhantomBrigade.AIOverworld.BT.Nodes.BTDecorator_Repeat\n" +
                "    m_taskChild: !PhantomBrigade.AIOverworld.BT.Nodes.BTComposite_Sequence\n      m_children:\n" +
                "      - !BTAction_SelectDestinationAroundPoint {originKey: patrol_origin, targetPositionKey: patrol_destination}\n" +
                "      - !BTAction_MoveToDestination {destinationKey: patrol_destination}\n");
            // Moves to movement_destination once, then notifies the commander with
            // movement_complete.
            Campaign.Config("overworld_behavior_tree", "deliver_cargo", "behaviorTree:\n  m_treeRoot: !PhantomBrigade.AIOverworld.BT.Nodes.BTComposite_Sequence\n    m_children:\n" +
                "    - !BTAction_MoveToDestination {destinationKey: movement_destination}\n    - !BTAction_NotifyCommander {notificationKey: movement_complete}\n");
            // Squares of side 100 centred at x 0, 100 and 200, so their borders meet at x 50 and x
            // 150. Every province lists aiw_west as its neighbour, and only aiw_east carries a
            // patrol tag filter, for aiw_patrol.
            foreach (var (key, x) in new[] { ("aiw_east", 0), ("aiw_west", 100), ("aiw_far", 200) })
                Campaign.Config("overworld_province_blueprint", key, $"position: {{x: {x}, y: 0, z: 0}}\nneighbourData: {{aiw_west: {{}}}}\nborder: [{{x: {x - 50}, y: 0, z: -50}}, " +
                    $"{{x: {x + 50}, y: 0, z: -50}}, {{x: {x + 50}, y: 0, z: 50}}, {{x: {x - 50}, y: 0, z: 50}}]\n" + (x == 0 ? "tagFilterPatrol: {aiw_patrol: true}\n" : ""));
            DataMultiLinker<DataContainerOverworldProvinceBlueprint>.LoadData();
            DataMultiLinker<DataContainerOverworldStateMachine>.LoadData();
            DataMultiLinker<DataContainerOverworldBehaviorTree>.LoadData();
            // The FSM helper is initialised only after the state machine data it reads has been
            // loaded.
            DataHelperOverworldFSM.Init();
            // Patrol and convoy lookups are reset after the new data is loaded and before the
            // campaign starts.
            OverworldAIPatrolSystem.ResetLookups();
            OverworldAIConvoySystem.ResetLookups();
            var playerBase = Campaign.Start();
            // (0, 0, -40) lies inside aiw_east, whose border spans x and z from -50 to 50.
            playerBase.GetLinkedOverworldEntity().ReplacePosition(new Vector3(0f, 0f, -40f));
            // A delta of one second per step, matching the one second Tick adds to simulation
            // time.
            Contexts.sharedInstance.overworld.ReplaceSimulationDeltaTime(1f);
            return playerBase;
        }

        /// <summary>Drops the provinces again, so entities other tests place near them stay outside any.</summary>
        public void Dispose()
        {
            // The recursive delete runs before the reload, so the linker is left holding no
            // province blueprints.
            System.IO.Directory.Delete(System.IO.Path.Combine(Application.dataPath, "Configs", "Data", "overworld_province_blueprint"), true);
            DataMultiLinker<DataContainerOverworldProvinceBlueprint>.LoadData();
        }

        /// <summary>A province's entity pair as the save loader makes it.</summary>
        private static OverworldEntity Province(string key, string faction, bool awake = true)
        {
            // Builds on the site Campaign.Site makes, adding the fields a loaded province carries:
            // internal name, data key and link, level, escalation and the awake flag.
            var province = Campaign.Site(key, faction).GetLinkedOverworldEntity();
            province.ReplaceNameInternal(key);
            province.AddDataKeyOverworldProvince(key);
            province.AddDataLinkOverworldProvince(DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(key));
            province.ReplaceProvinceLevel(1);
            province.AddProvinceEscalationLevel(0);
            // A sleeping province is skipped by patrol spawning and fails spawn requests that
            // check wakefulness, as the tests below show.
            province.isProvinceSimulationAwake = awake;
            return province;
        }

        private static OverworldEntity Spawn(string blueprint, float x, float z = 0f) =>
            OverworldUtility.InstantiateFromBlueprint(blueprint, new Vector3(x, 0f, z));

        /// <summary>
        /// Maps the current state id back to its name so asserts can compare names.
        /// </summary>
        private static string State(OverworldEntity agent) =>
            agent.agentStateMachine.stateMachine.StateIdToName(agent.agentStateMachine.currentStateId);

        /// <summary>Advances simulation time by one second and runs the systems in order.</summary>
        private static void Tick(params IExecuteSystem[] systems)
        {
            var overworld = Contexts.sharedInstance.overworld;
            // Time advances before the systems run, so each system in this call sees the new time.
            overworld.ReplaceSimulationTime(overworld.simulationTime.f + 1f);
            foreach (var system in systems)
                system.Execute();
        }

        [Fact]
        public void TheStateMachineFollowsMessagesDropsThoseOfAnEndedStateAndTimesOutAChase()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            var init = new OverworldFSMInit(contexts);
            var messages = new OverworldFSMProcessMessages(contexts);
            var agent = contexts.overworld.CreateEntity();
            // The agent starts with an invalid state id. OverworldFSMInit moves it into the
            // machine's initial state, patrolling.
            agent.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), FastFSM.InvalidID, 0);
            init.Execute();

            // Queued while patrolling: the state-bound "player_lost" dies with the state the first
            // message ends; an unknown message changes nothing.
            OverworldFSMUtil.QueueMessage(agent, "player_detected");
            // The true flag binds player_lost to the current state. player_detected ends
            // patrolling first, so this message is dropped and the agent stays in chasing.
            OverworldFSMUtil.QueueMessage(agent, "player_lost", true);
            OverworldFSMUtil.QueueMessage(agent, "no_such_message");
            messages.Execute();
            // Chasing brings the attack_player order and the 1.5 speed target from the state's
            // linked data.
            Assert.Equal(("chasing", "attack_player", 1.5f), (State(agent), agent.currentAIOrder.behaviorKey, agent.movementSpeedMultiplierTween.toVal));

            // The chase's entry command gives up the pursuit after its time limit.
            var states = new List<string>();
            // Only the message system runs here. The timed message fires on the third tick, when
            // the 3-second limit is reached, and the timed queue is empty afterwards.
            for (int i = 0; i < 3; i++)
            {
                Tick(messages);
                states.Add(State(agent));
            }
            Assert.Equal(new[] { "chasing", "chasing", "patrolling" }, states);
            Assert.Empty(contexts.overworld.stateMachineMessages.messagesTimed);
        }

        [Fact]
        public void AnAgentSeeingThePlayerFillsItsMeterChasesThenReturnsWhenThePlayerIsLost()
        {
            var playerBase = Start().GetLinkedOverworldEntity();
            var contexts = Contexts.sharedInstance;
            contexts.overworld.ReplaceBaseStats(new SortedDictionary<string, float> { ["sensor_scan_time_enemy"] = 1f });
            var awareness = new OverworldAIAwarenessSystem(contexts);
            var commander = new OverworldAIFactionCommanderSystem(contexts);
            var init = new OverworldFSMInit(contexts);
            var messages = new OverworldFSMProcessMessages(contexts);
            // At (0, 0, -30) the patrol is 10 from the base, inside its vision of 20.
            var patrol = Spawn("aiw_patrol", 0f, -30f);
            patrol.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), FastFSM.InvalidID, 0);

            var seen = new List<(PlayerDetectionStatus.DetectionState, string)>();
            for (int i = 0; i < 3; i++)
            {
                // With the systems in this order, a detection and the state change it causes show
                // up in the same tick, as the second recorded entry shows.
                Tick(awareness, commander, init, messages);
                seen.Add((patrol.playerDetectionStatus.state, State(patrol)));
            }
            Assert.Equal(new[] { (PlayerDetectionStatus.DetectionState.Hinted, "patrolling"), (PlayerDetectionStatus.DetectionState.Detected, "chasing"),
                (PlayerDetectionStatus.DetectionState.Detected, "chasing") }, seen);
            Assert.Equal(playerBase.id.id, patrol.agentEntityBlackboard.entityData["player"]);
            Assert.Equal(new Vector3(0f, 0f, -40f), patrol.agentDataBlackboard.vectorData["player_position"]);

            // At z = 40 the base is 70 away, beyond the vision of 20, so one tick clears the
            // detection, the player entry and the chase.
            playerBase.ReplacePosition(new Vector3(0f, 0f, 40f));
            Tick(awareness, commander, init, messages);
            Assert.Equal((PlayerDetectionStatus.DetectionState.NotDetected, "patrolling"), (patrol.playerDetectionStatus.state, State(patrol)));
            Assert.False(patrol.agentEntityBlackboard.entityData.ContainsKey("player"));
        }

        [Fact]
        public void AnUndefendedPlayerSiteSpottedOutsidePlayerLandSendsTheAgentToTakeIt()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            contexts.overworld.ReplaceBaseStats(new SortedDictionary<string, float> { ["sensor_scan_time_enemy"] = 1f });
            var systems = new IExecuteSystem[] { new OverworldUpdateUndefendedSiteTargetability.CombatUnitsSystem(contexts), new OverworldAIAwarenessSystem(contexts),
                new OverworldAIFactionCommanderSystem(contexts), new OverworldFSMInit(contexts), new OverworldFSMProcessMessages(contexts) };
            // aiw_east is invader land and aiw_west is the player's. Each gets an outpost 10 past
            // its centre and a patrol 10 further along.
            var provinces = new[] { Province("aiw_east", "Invaders"), Province("aiw_west", "Phantoms") };
            var sites = new List<OverworldEntity>();
            var agents = new List<OverworldEntity>();
            for (int i = 0; i < 2; i++)
            {
                var site = Spawn("aiw_outpost", i * 100f + 10f);
                // The outpost is tied to its province through the province's persistent id.
                site.ReplaceProvinceCurrent(provinces[i].GetLinkedPersistentEntity().id.id);
                site.GetLinkedPersistentEntity().hasCombatUnits = true;
                // The flag is set and then cleared, so the site ends with no combat units after a
                // change to the flag.
                site.GetLinkedPersistentEntity().hasCombatUnits = false;
                sites.Add(site);
                agents.Add(Spawn("aiw_patrol", i * 100f + 20f));
                agents[i].ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), FastFSM.InvalidID, 0);
            }

            Tick(systems);
            Tick(systems);
            // Only the agent in invader land assaults. The one beside the player's outpost keeps
            // patrolling even though it reaches Detected.
            Assert.Equal(new[] { "assaulting", "patrolling" }, agents.Select(State));
            // The assault targets the outpost by its id and heads for its position.
            Assert.Equal((sites[0].id.id, sites[0].position.v), (agents[0].agentEntityBlackboard.entityData["target_entity"], agents[0].agentDataBlackboard.vectorData["movement_destination"]));
            Assert.Equal(PlayerDetectionStatus.DetectionState.Detected, agents[1].playerDetectionStatus.state);
        }

        [Fact]
        public void AnAwakeProvinceBelowItsQuotaGetsAPatrolOfItsTagsFromItsSiteUntilItSleeps()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            var systems = new IExecuteSystem[] { new OverworldAIPatrolDespawnSystem(contexts), new OverworldAIPatrolSystem(contexts),
                new OverworldSpawningManagerSystem(contexts), new OverworldFSMInit(contexts) };
            var province = Province("aiw_east", "Invaders");
            var depot = Spawn("aiw_depot", 20f);
            Tick(systems);
            Tick(systems);

            // Exactly one patrol is owned by aiw_east, matching the quota of 1 and the blueprint
            // its tag filter allows.
            var patrol = Assert.Single(contexts.overworld.GetEntitiesWithProvinceSpawnOwner("aiw_east"), x => x.isPatrolSquad);
            Assert.Equal(("aiw_patrol", depot.id.id, "simple_patrol"), (patrol.dataKeyOverworldEntityBlueprint.s, patrol.parent.overworldID, patrol.currentAIOrder.behaviorKey));
            // The patrol appears 1 unit from the depot it came from, which becomes its parent, and
            // its spawn_origin lies inside aiw_east's border.
            Assert.Equal(1f, Vector3.Distance(patrol.position.v, depot.position.v), 3);
            Assert.True(province.dataLinkOverworldProvince.data.IsInsideBorder(patrol.agentDataBlackboard.vectorData["spawn_origin"]));

            // Once the province sleeps, a single tick destroys its patrol while the depot it
            // spawned from stays.
            province.isProvinceSimulationAwake = false;
            Tick(systems);
            Assert.True(patrol.isDestroyed);
            Assert.False(depot.isDestroyed);
        }

        [Fact]
        public void PatrolsAreOnlySpawnedInAwakeInvaderProvincesAndUnseenSurplusIsRemoved()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            var systems = new IExecuteSystem[] { new OverworldAIPatrolSystem(contexts), new OverworldSpawningManagerSystem(contexts) };
            var east = Province("aiw_east", "Invaders");
            // aiw_west is invader land but asleep, and aiw_far belongs to the player. Each holds a
            // depot, so only the province's state keeps patrols from spawning there.
            Province("aiw_west", "Invaders", false);
            Province("aiw_far", "Phantoms");
            foreach (float x in new[] { 120f, 220f })
                Spawn("aiw_depot", x);
            // Three patrols already stand in aiw_east, against a quota of 1; only the first is in
            // the player's vision.
            var patrols = new[] { Spawn("aiw_patrol", 10f), Spawn("aiw_patrol", 20f), Spawn("aiw_patrol", 30f) };
            foreach (var patrol in patrols)
                patrol.isPatrolSquad = true;
            patrols[0].isInPlayerVisionRange = true;
            east.ReplaceProvinceEscalationLevel(1);

            Tick(systems);
            Tick(systems);
            // The two patrols outside player vision are removed, and the seen one is kept.
            Assert.Equal(new[] { false, true, true }, patrols.Select(x => x.isDestroyed));
            // No patrol was spawned for the sleeping province or the player's province.
            Assert.DoesNotContain(contexts.overworld.GetEntities(), x => x.isPatrolSquad && x.provinceSpawnOwner.provinceNameInternal != "aiw_east");
        }

        [Fact]
        public void APatrolWalksToTheWalkablePointNearestARingAroundItsOrigin()
        {
            // A minimum and maximum search radius of 30 make the ring exactly 30 around the
            // origin.
            Start("aiSearchMinRadius: 30\naiSearchMaxRadius: 30\n");
            var navigation = new GameObject("navigation").AddComponent<AstarPath>();
            // A graph with only two walkable nodes, at x 0 and x 200.
            navigation.data.graphs = new Pathfinding.NavGraph[] { new Pathfinding.PhantomNavGraph { nodes = new[] {
                new Area.AreaNavNode { position = Vector3.zero }, new Area.AreaNavNode { position = new Vector3(200f, 0f, 0f) } } } };
            AstarPath.active = navigation;
            try
            {
                var contexts = Contexts.sharedInstance;
                var systems = new IExecuteSystem[] { new OverworldFSMInit(contexts), new OverworldAIBehaviorAssignmentSystem(contexts), new OverworldAIBehaviorSystem(contexts) };
                var patrol = Spawn("aiw_patrol", 20f);
                patrol.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), FastFSM.InvalidID, 0);
                Tick(systems);
                // The origin is (20, 0, 0), so every ring point lies within 50 of the node at 0
                // and at least 150 from the one at 200. The request therefore ends at zero.
                Assert.Equal((new Vector3(20f, 0f, 0f), Vector3.zero), (patrol.agentDataBlackboard.vectorData["patrol_origin"], patrol.pathfindingRequest.endPoint));

                // The movement systems' part: the path is taken and the patrol stands at its point.
                patrol.RemovePathfindingRequest();
                patrol.ReplacePosition(Vector3.zero);
                // Standing at its point with the request removed, the patrol gets no new request
                // over two ticks.
                Tick(systems);
                Tick(systems);
                Assert.False(patrol.hasPathfindingRequest);

                // With the origin moved to x 200, every ring point is nearest the node at 200.
                patrol.agentDataBlackboard.vectorData["patrol_origin"] = new Vector3(200f, 0f, 0f);
                Tick(systems);
                Assert.Equal(new Vector3(200f, 0f, 0f), patrol.pathfindingRequest.endPoint);
            }
            finally
            {
                // Clearing AstarPath.active in finally keeps this graph out of later tests even
                // when an assert fails.
                AstarPath.active = null;
            }
        }

        [Fact]
        public void AConvoyIsSentBetweenTwoDepotsAndRedirectedToAnotherOnArrival()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            var systems = new IExecuteSystem[] { new OverworldAIConvoySystem(contexts), new OverworldSpawningManagerSystem(contexts), new OverworldAIFactionCommanderSystem(contexts),
                new OverworldFSMInit(contexts), new OverworldAIBehaviorAssignmentSystem(contexts), new OverworldAIBehaviorSystem(contexts) };
            Province("aiw_east", "Invaders");
            // Two depots 40 apart in aiw_east; with a target population of 1, one convoy is sent
            // between them.
            var depots = new[] { Spawn("aiw_depot", 20f), Spawn("aiw_depot", -20f) };
            Tick(systems);

            var convoy = Assert.Single(contexts.overworld.GetEntities(), x => x.isConvoySquad);
            // The destination is read from the blackboard, since either depot can be chosen.
            var to = IDUtility.GetOverworldEntity(convoy.agentEntityBlackboard.entityData["target_entity"]);
            var from = depots.Single(x => x != to);
            Assert.Contains(to, depots);
            Assert.Equal(("deliver_cargo", to.position.v), (convoy.currentAIOrder.behaviorKey, convoy.agentDataBlackboard.vectorData["movement_destination"]));
            Assert.Equal(to.position.v, convoy.pathfindingRequest.endPoint);

            // The movement systems' part: the path is taken and the convoy stands at its goal.
            convoy.RemovePathfindingRequest();
            convoy.ReplacePosition(to.position.v);
            Tick(systems);
            Tick(systems);
            // On arrival the convoy is redirected to the other aiw_depot site, the reassignment
            // tag in the settings. The same convoy goes on rather than a new one being spawned.
            Assert.Equal((from.id.id, from.position.v), (convoy.agentEntityBlackboard.entityData["target_entity"], convoy.agentDataBlackboard.vectorData["movement_destination"]));
            Assert.False(convoy.isDestroyed);
            Assert.Single(contexts.overworld.GetEntities(), x => x.isConvoySquad);
        }
        [Fact]
        public void ALostBattleSendsTheNearestAggressiveUnitInRangeToInvestigate()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            var systems = new IExecuteSystem[] { new OverworldAIAlertSystem(contexts), new OverworldAIFactionCommanderSystem(contexts),
                new OverworldFSMInit(contexts), new OverworldFSMProcessMessages(contexts) };
            Province("aiw_east", "Invaders");
            var site = Spawn("aiw_depot", 20f);
            // A meter of 1 marks the lost battle as seen; compare the 0.5 loss in the next test,
            // which sends nobody.
            site.ReplacePlayerDetectionMeter(-99, 1f, 0f);
            // near is 20 from the site and far is 50, both within the response range of 60. The
            // convoy at 21 is nearer, but its blueprint is not aggressive.
            var near = Spawn("aiw_patrol", 40f);
            var far = Spawn("aiw_patrol", -30f);
            Spawn("aiw_convoy", 21f);
            foreach (var patrol in new[] { near, far })
                patrol.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), FastFSM.InvalidID, 0);

            contexts.persistent.ReplaceCombatOutcomeAINotification(PhantomBrigade.Game.CombatOutcome.Defeat, site.GetLinkedPersistentEntity().id.id);
            Tick(systems);
            Assert.Equal(site.position.v, near.agentDataBlackboard.vectorData["patrol_origin"]);
            // Only the nearest patrol is sent: its patrol_origin becomes the site and it enters
            // responding.
            Assert.Equal(("responding", "patrolling"), (State(near), State(far)));
            // The notification is consumed in the same tick.
            Assert.False(contexts.persistent.hasCombatOutcomeAINotification);
        }

        [Fact]
        public void WithNoUnitInRangeTheNearestTaggedSiteSendsASquadAndUnseenOrLiberatedLossesSendNobody()
        {
            Start();
            // Response squads start from sites tagged aiw_depot within 150 of the loss and are
            // spawned from blueprints tagged aiw_patrol.
            Campaign.Config("investigation_squad", "aiw_response", "originLocationTags: [{tag: aiw_depot}]\nmaximumDistance: 150\ninvestigationSquadTags: {aiw_patrol: true}\n");
            DataMultiLinker<DataBlockInvestigationSquad>.LoadData();
            var contexts = Contexts.sharedInstance;
            var systems = new IExecuteSystem[] { new OverworldAIAlertSystem(contexts), new OverworldAIFactionCommanderSystem(contexts) };
            Province("aiw_east", "Invaders");
            Province("aiw_far", "Phantoms");
            // The patrol at 120 is 140 from the first loss, beyond the response range of 60, so no
            // unit answers and a site must send a squad.
            var far = Spawn("aiw_patrol", 120f);
            var depot = Spawn("aiw_depot", 10f);
            Spawn("aiw_depot", 100f);
            // Each loss spawns a battle entity with the given meter, sends a defeat notification
            // for it and ticks once.
            void Loss(float x, float meter)
            {
                var battle = Spawn("aiw_convoy", x);
                battle.ReplacePlayerDetectionMeter(-99, meter, 0f);
                contexts.persistent.ReplaceCombatOutcomeAINotification(PhantomBrigade.Game.CombatOutcome.Defeat, battle.GetLinkedPersistentEntity().id.id);
                Tick(systems);
            }

            Loss(-20f, 1f);
            var squad = Assert.Single(contexts.overworld.GetEntities(), x => x.isResponseSquad);
            // The depot at 10 is 30 from the loss, nearer than the one at 100. It sends the squad
            // and gets the 30-second reinforcement cooldown.
            Assert.Equal(("aiw_patrol", depot.id.id, 30f), (squad.dataKeyOverworldEntityBlueprint.s, squad.parent.overworldID, depot.reinforcementCooldown.f));
            Assert.Equal(new Vector3(-20f, 0f, 0f), squad.agentDataBlackboard.vectorData["patrol_origin"]);

            // x 30 with a half-filled meter is an unseen loss, and x 210 lies in aiw_far, the
            // player's province.
            Loss(30f, 0.5f);
            Loss(210f, 1f);
            Assert.Single(contexts.overworld.GetEntities(), x => x.isResponseSquad);
            Assert.Equal(new Vector3(-20f, 0f, 0f), squad.agentDataBlackboard.vectorData["patrol_origin"]);
            // Neither later loss sent anyone: the squad keeps its first origin, and the far patrol
            // has none.
            Assert.False(far.agentDataBlackboard.vectorData.ContainsKey("patrol_origin"));
        }

        [Fact]
        public void AnInvaderProvinceSendsAnAssaultSquadIntoAPlayerNeighbourUpToTheQuota()
        {
            // The appended settings set a counter-attack quota of 1 and a chance of 100.
            Start("aiCounterAttackQuota: 1\nprovinceCounterAttackChance: 100\n");
            // Attack squads leave from aiw_depot sites toward aiw_outpost sites and use aiw_patrol
            // blueprints.
            Campaign.Config("attack_squad", "aiw_assault", "originLocationTags: [{tag: aiw_depot}]\ndestinationLocationTags: [{tag: aiw_outpost}]\nattackSquadTags: {aiw_patrol: true}\n");
            DataMultiLinker<DataBlockAttackSquad>.LoadData();
            var contexts = Contexts.sharedInstance;
            var system = new OverworldAICounterAttackSystem(contexts);
            Province("aiw_east", "Invaders");
            Province("aiw_west", "Phantoms");
            var depot = Spawn("aiw_depot", 20f);
            // The outpost at 120 lies in aiw_west, the player's neighbour of aiw_east.
            var outpost = Spawn("aiw_outpost", 120f);
            Tick(system);
            Tick(system);

            var squad = Assert.Single(contexts.overworld.GetEntities(), x => x.hasCurrentAIOrder);
            // The single squad starts on the depot and targets the outpost's entity and position
            // with the assault_site order.
            Assert.Equal(("assault_site", depot.position.v, outpost.id.id, outpost.position.v), (squad.currentAIOrder.behaviorKey, squad.position.v,
                squad.agentEntityBlackboard.entityData["target_entity"], squad.agentDataBlackboard.vectorData["movement_destination"]));
        }

        [Fact]
        public void SpawnRequestsFailingTheirProvinceOrEndpointChecksAreDroppedOnePerTick()
        {
            Start();
            var contexts = Contexts.sharedInstance;
            var manager = new OverworldSpawningManagerSystem(contexts);
            Province("aiw_east", "Invaders");
            Province("aiw_west", "Invaders", false);
            // The depot is an invader site and the outpost a player site, both inside aiw_east.
            int depot = Spawn("aiw_depot", 20f).id.id, outpost = Spawn("aiw_outpost", 30f).id.id;
            // Every request asks for an awake invader province and an invader source entity.
            EntitySpawningManager.SpawnRequest Request(EntitySpawningManager.SpawnType type, string province, int from) => new EntitySpawningManager.SpawnRequest
            {
                entType = type, blueprintKey = "aiw_patrol", provinceKey = province, fromEntId = from, toEntId = -1, checkFromEntFaction = "Invaders",
                checkProvinceSimAwake = true, checkProvinceFaction = "Invaders"
            };
            // Fails the wake check: aiw_west is asleep.
            OverworldSpawningUtility.QueueSpawnRequest(Request(EntitySpawningManager.SpawnType.Patrol, "aiw_west", depot));
            // Fails the source faction check: the outpost belongs to Phantoms.
            OverworldSpawningUtility.QueueSpawnRequest(Request(EntitySpawningManager.SpawnType.Patrol, "aiw_east", outpost));
            // A convoy request with the same fields as the valid patrol request below fails its
            // checks.
            OverworldSpawningUtility.QueueSpawnRequest(Request(EntitySpawningManager.SpawnType.Convoy, "aiw_east", depot));
            // Names a province that has no blueprint.
            OverworldSpawningUtility.QueueSpawnRequest(Request(EntitySpawningManager.SpawnType.Patrol, "aiw_missing", depot));
            // The only request that passes every check.
            OverworldSpawningUtility.QueueSpawnRequest(Request(EntitySpawningManager.SpawnType.Patrol, "aiw_east", depot));

            var spawned = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                Tick(manager);
                spawned.Add(contexts.overworld.GetEntities().Count(x => x.isPatrolSquad || x.isConvoySquad));
            }
            // One request is dropped per tick, so the valid fifth request spawns its patrol on the
            // fifth tick.
            Assert.Equal(new[] { 0, 0, 0, 0, 1 }, spawned);
        }
    }
}
