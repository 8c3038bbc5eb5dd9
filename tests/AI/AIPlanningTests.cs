using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.AI.BT;
using PhantomBrigade.AI.Components;
using PhantomBrigade.AI.Systems;
using PhantomBrigade.Data;
using Tests.Combat;
using Tests.Equipment;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    [Collection("AI")]
    public class AIPlanningTests
    {
        const float g = 3f;
        static Vector3 At(int x, int z) => new Vector3(x, 1, z) * g; // standing on the floor at height 0

        /// <summary>A floor of x by z points, scanned into the nav graph the way a combat start does.</summary>
        internal static void Floor(int x, int z, params Vector3Int[] blocks)
        {
            EquipmentData.Write("Settings", "area", "horizontalCost: 10\ndiagonalCost: 14\njumpUpCost: 30\njumpDownCost: 20\n");
            DataLinker<DataContainerSettingsArea>.LoadData();
            File.Delete(Path.Combine(Application.dataPath, "Configs", "Data", "Settings", "area.yaml"));
            AreaTests.Load(new Vector3Int(x, 3, z), (from i in Enumerable.Range(0, x) from k in Enumerable.Range(0, z) select new Vector3Int(i, 0, k)).Concat(blocks));
            var contexts = new Contexts();
            var pathfinding = new PhantomBrigade.Combat.Systems.CombatPathfindingSystem(contexts);
            pathfinding.Initialize();
            contexts.combat.isPathRescanRequest = true;
            pathfinding.Execute();
            Object.DestroyImmediate(contexts.combat.pathfindingLink.pathfinder.gameObject);
        }

        /// <summary>
        /// An AI unit of the Invaders at a place, running the behaviour, with a move action of its
        /// speed (6); Dispose clears the combat side.
        /// </summary>
        internal static CombatUnit AIUnit(string behavior, Vector3 position)
        {
            var unit = new CombatUnit("ai_mech", new Dictionary<string, float>(), ("ai_body", 100f, 0f, 1));
            unit.persistent.AddFaction("Invaders");
            unit.persistent.dataLinkUnitBlueprint.data.aiBehavior = behavior;
            unit.combat.ReplacePosition(position);
            unit.combat.AddMovementSpeedCurrent(6f);
            unit.combat.isUnitUncrewed = true;
            unit.combat.isAIControllable = true;
            EquipmentData.Write("action", "ai_move", "dataUI: {}\ndataCore: {trackType: Primary, duration: 1}\ndataMovement: {movementSpeedScalar: 1}\n" +
                "dataAI: {possibleActionTypes: [{aiActionType: Move, weightType: DataConstant, weightConstant: 1}]}\n");
            DataMultiLinker<DataContainerAction>.LoadData();
            return unit;
        }

        /// <summary>
        /// A bare unit as the AI sees it: functional, of a faction, in combat. With a behaviour it
        /// is an uncrewed AI unit; without, a piloted one.
        /// </summary>
        internal static PersistentEntity Unit(string faction, Vector3 position, string behavior = null)
        {
            var contexts = CombatUnit.Contexts;
            var persistent = contexts.persistent.CreateEntity();
            persistent.isFunctional = true;
            persistent.AddFaction(faction);
            persistent.AddDataKeyUnitClass("mech");
            persistent.AddDataLinkUnitBlueprint(new DataContainerUnitBlueprint { aiBehavior = behavior });
            var combat = contexts.combat.CreateEntity();
            combat.isUnitTag = true;
            combat.AddContextLinkPersistent(persistent.id.id);
            combat.AddPosition(position);
            combat.AddMovementSpeedCurrent(6f);
            persistent.AddContextLinkCombat(combat.id.id);
            if (behavior == null)
                persistent.AddEntityLinkPilot(contexts.persistent.CreateEntity().id.id);
            else
                combat.isUnitUncrewed = combat.isAIControllable = true;
            return persistent;
        }

        internal static PersistentEntity Enemy(Vector3 position) => Unit("Phantoms", position);

        internal static void Behavior(string name, string yaml)
        {
            string folder = Path.Combine(Application.dataPath, "Configs", "Behaviors");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".yaml"), yaml);
        }

        /// <summary>Asks for a plan and runs the AI systems frame by frame until it is done.</summary>
        internal static void Plan(CombatAISystems systems)
        {
            var ai = CombatUnit.Contexts.aI;
            ai.ReplaceAIPlanningRequest(AIPhase.Start);
            for (int i = 0; i < 10 && ai.aIPlanningRequest.phase != AIPhase.Finished; i++)
                systems.Execute();
            Assert.Equal(AIPhase.Finished, ai.aIPlanningRequest.phase);
        }

        internal static void Cleanup(global::Entitas.ISystem systems, params PersistentEntity[] enemies)
        {
            if (systems is global::Entitas.Systems feature)
                feature.DeactivateReactiveSystems();
            else
                ((global::Entitas.IReactiveSystem)systems).Deactivate();
            foreach (var e in CombatUnit.Contexts.aI.GetEntities())
                e.Destroy();
            foreach (var unit in enemies)
            {
                IDUtility.GetLinkedPilot(unit)?.Destroy();
                unit.Destroy();
            }
        }

        [Fact]
        public void AIUnitsPlanMovesTowardTheirEnemyToApproachAndAwayToRetreat()
        {
            Floor(5, 2);
            Behavior("ai_approach", "m_treeRoot: !BTAction_MoveApproach\n  m_targetSource: !VariableSource_BlackboardTarget {}\n");
            // Retreat a node at a time, searching up to 3 nodes away, until the unit's own time in the turn.
            Behavior("ai_retreat", "m_treeRoot: !BTAction_RetreatFromTarget\n  m_targetSource: !VariableSource_BlackboardTarget {}\n" +
                "  m_searchNSteps: 3\n  m_threshold: !VariableSource_IndividualTimeOffset {}\n");
            // Each goes for the enemy nearest to it, so each follows its own cost table.
            EquipmentData.Write("ai_targeting_profile", "ai_near", "values: {Distance: -1}\n");
            DataMultiLinker<DataContainerAITargetingProfile>.LoadData();
            var contexts = CombatUnit.Contexts;
            var systems = new CombatAISystems(contexts);
            using var ai = AIUnit("ai_approach", At(0, 0));
            ai.combat.AddAITargetingProfileKey("ai_near");
            var retreating = Unit("Invaders", At(3, 1), "ai_retreat");
            IDUtility.GetLinkedCombatEntity(retreating).AddAITargetingProfileKey("ai_near");
            var target = Enemy(At(4, 0));
            var other = Enemy(At(4, 1));
            contexts.combat.ReplaceCurrentTurn(0);
            contexts.combat.ReplaceTurnLength(5);
            try
            {
                systems.Execute();
                var agent = contexts.aI.GetEntitiesWithContextLinkCombat(ai.combat.id.id).Single();
                Assert.Equal("ai_approach", agent.agentBehaviorTree.t.Name);
                contexts.aI.GetEntitiesWithContextLinkCombat(retreating.contextLinkCombat.id).Single().ReplaceAgentBlackboardIndividualTimeOffset(4.9f);

                Plan(systems);
                Assert.Equal(target.contextLinkCombat.id, agent.agentBehaviorBlackboard.targetId);
                ActionEntity Move(int unit) => contexts.action.GetEntitiesWithActionOwner(unit).Single(a => a.dataKeyAction.s == "ai_move");
                // Node by node along the floor, at the unit's speed of 6: 12 metres in 2 seconds.
                Assert.Equal(Enumerable.Range(0, 5).Select(x => At(x, 0)), Move(ai.combat.id.id).movementPath.points);
                Assert.Equal(2f, Move(ai.combat.id.id).duration.f, 3);
                // The other goes off to the place farthest from its enemy.
                Assert.Equal(new[] { At(3, 1), At(2, 1), At(1, 0), At(0, 0) }, Move(retreating.contextLinkCombat.id).movementPath.points);
            }
            finally
            {
                Cleanup(systems, target, other, retreating);
            }
        }

        [Fact]
        public void AIUnitStrafesSidewaysAroundItsEnemy()
        {
            Floor(3, 3);
            // The places it strafes to are the enemy's bearing turned a quarter either way.
            EquipmentData.Write("Settings", "ai", "strafeAngle: 90\n");
            DataLinker<DataContainerSettingsAI>.LoadData();
            File.Delete(Path.Combine(Application.dataPath, "Configs", "Data", "Settings", "ai.yaml"));
            Behavior("ai_strafe", "m_treeRoot: !BTAction_MoveStrafe {m_targetSource: !VariableSource_BlackboardTarget {}}\n");
            var contexts = CombatUnit.Contexts;
            var systems = new CombatAISystems(contexts);
            using var ai = AIUnit("ai_strafe", At(0, 0));
            var target = Enemy(At(2, 0));
            contexts.combat.ReplaceCurrentTurn(0);
            contexts.combat.ReplaceTurnLength(5);
            try
            {
                systems.Execute();
                Plan(systems);
                // One side is off the floor, so it goes to the other, then back across as the bearing turns, and on
                // to and fro for the whole turn (each run of the node may swap sides again): 30 metres at its speed of 6.
                var move = contexts.action.GetEntitiesWithActionOwner(ai.combat.id.id).Single(a => a.dataKeyAction.s == "ai_move");
                Assert.Equal(new[] { At(0, 0), At(0, 1), At(0, 2), At(0, 1), At(0, 0), At(0, 1), At(0, 2), At(0, 1), At(0, 0), At(0, 1), At(0, 2) },
                    move.movementPath.points);
            }
            finally
            {
                DataLinker<DataContainerSettingsAI>.LoadData();
                Cleanup(systems, target);
            }
        }

        [Fact]
        public void AIUnitClosesOnTheEnemyInItsWeaponRangeAndAttacksItOnceNearEnough()
        {
            Floor(5, 1);
            EquipmentData.Write("action", "ai_fire", "dataUI: {}\ndataCore: {trackType: Secondary, durationType: Data, duration: 1.5}\ndataEquipment: {partSocket: ai_body}\n" +
                "dataAI: {possibleActionTypes: [{aiActionType: AttackMain, weightType: DataConstant, weightConstant: 1}]}\n");
            // Fire when within 4 metres of the target, else approach it; checked afresh at each step.
            Behavior("ai_attack", "m_treeRoot: !PhantomBrigade.AI.BT.Nodes.BTComposite_Selector\n  m_dynamic: true\n  m_children:\n" +
                "  - !PhantomBrigade.AI.BT.Nodes.BTComposite_Sequence\n    m_children:\n" +
                "    - !BTCondition_CheckRangeTo {m_targetSource: !VariableSource_BlackboardTarget {}, m_checkType: LessOrEqualTo, m_checkThreshold: 4}\n" +
                "    - !BTAction_UseEquipment {m_actionType: AttackMain, m_targetIDSource: !VariableSource_BlackboardTargetID {}}\n" +
                "  - !BTAction_MoveApproach {m_targetSource: !VariableSource_BlackboardTarget {}}\n");
            var contexts = CombatUnit.Contexts;
            var systems = new CombatAISystems(contexts);
            using var ai = AIUnit("ai_attack", At(0, 0));
            // The weapon's best range is up to 9 metres: the near enemy is in it, the far one is not.
            ai.parts["ai_body"].AddEffectivenessData(1f, 5f, new Vector4(0f, 0f, 9f, 30f), 1f, Vector4.zero);
            var near = Enemy(At(2, 0));
            var far = Enemy(At(4, 0));
            contexts.combat.ReplaceCurrentTurn(0);
            contexts.combat.ReplaceTurnLength(5);
            try
            {
                systems.Execute();
                Plan(systems);

                var actions = contexts.action.GetEntitiesWithActionOwner(ai.combat.id.id);
                var move = actions.Single(a => a.dataKeyAction.s == "ai_move");
                Assert.Equal(new[] { At(0, 0), At(1, 0) }, move.movementPath.points);
                var fire = actions.Where(a => a.dataKeyAction.s == "ai_fire").OrderBy(a => a.startTime.f).ToList();
                // The step after it sets off (0.1 s), the place it is going to is in reach: it fires on
                // the move, and again one planning step after each shot ends.
                Assert.Equal(new[] { 0.1f, 1.7f, 3.3f, 4.9f }, fire.Select(a => (float)System.Math.Round(a.startTime.f, 3)));
                Assert.All(fire, a => Assert.Equal(near.contextLinkCombat.id, a.targetedEntity.combatID));
                Assert.Equal(ai.parts["ai_body"].id.id, fire[0].activeEquipmentPart.equipmentID);
            }
            finally
            {
                Cleanup(systems, near, far);
            }
        }
    
        [Fact]
        public void TargetsAreChosenByProfileFromDataStricterProfilesFirstAndOnlyAmongFightingEnemies()
        {
            // The first profile spreads targets (an enemy already chosen counts -100), the second,
            // of higher priority, picks first; both prefer near enemies.
            EquipmentData.Write("ai_targeting_profile", "ai_spread", "values: {Distance: -1, TargetedCount: -100}\n");
            EquipmentData.Write("ai_targeting_profile", "ai_first", "priority: 5\nvalues: {Distance: -1}\n");
            DataMultiLinker<DataContainerAITargetingProfile>.LoadData();
            Behavior("ai_idle", "m_treeRoot: !Condition_Fixed {}\n");
            var contexts = CombatUnit.Contexts;
            var systems = new CombatAISystems(contexts);
            using var spread = AIUnit("ai_idle", At(0, 0));
            spread.combat.AddAITargetingProfileKey("AI_Spread");
            var first = Unit("Invaders", At(0, 0), "ai_idle");
            var firstCombat = IDUtility.GetLinkedCombatEntity(first);
            firstCombat.AddAITargetingProfileKey("ai_first");
            var near = Enemy(At(1, 0));
            var far = Enemy(At(3, 0));
            // Nearer still, but out of the fight: a knocked out pilot, a hidden unit, a wreck.
            var knockedOut = Enemy(At(0, 1));
            IDUtility.GetLinkedPilot(knockedOut).isKnockedOut = true;
            var hidden = Enemy(At(0, 1));
            IDUtility.GetLinkedCombatEntity(hidden).isHidden = true;
            var wreck = Enemy(At(0, 1));
            wreck.isFunctional = false;
            contexts.combat.ReplaceCurrentTurn(0);
            contexts.combat.ReplaceTurnLength(5);
            try
            {
                systems.Execute();
                Plan(systems);
                int TargetOf(CombatEntity unit) => contexts.aI.GetEntitiesWithContextLinkCombat(unit.id.id).Single().agentBehaviorBlackboard.targetId;
                Assert.Equal(near.contextLinkCombat.id, TargetOf(firstCombat));
                Assert.Equal(far.contextLinkCombat.id, TargetOf(spread.combat));
            }
            finally
            {
                Cleanup(systems, first, near, far, knockedOut, hidden, wreck);
            }
        }
    
        [Fact]
        public void EachAIUnitIsBoundOneAgentWithItsBehaviourWhichIsDroppedWithTheUnit()
        {
            Behavior("ai_a", "m_treeRoot: !Condition_Fixed {}\n");
            Behavior("ai_b", "m_treeRoot: !Condition_Fixed {m_result: true}\n");
            var contexts = CombatUnit.Contexts;
            var systems = new CombatAISystems(contexts);
            using var plain = AIUnit("ai_a", At(0, 0));
            var keyedUnit = Unit("Invaders", At(1, 0), "ai_a");
            var keyed = IDUtility.GetLinkedCombatEntity(keyedUnit);
            keyed.AddAIBehaviorKey("ai_b"); // the unit's own key wins over its blueprint's
            var unknownUnit = Unit("Invaders", At(2, 0), "ai_none");
            var unknown = IDUtility.GetLinkedCombatEntity(unknownUnit);
            var orphan = contexts.combat.CreateEntity(); // no persistent unit to read a behaviour from
            orphan.isAIControllable = true;
            try
            {
                systems.Execute();
                AIEntity Agent(CombatEntity unit) => contexts.aI.GetEntitiesWithContextLinkCombat(unit.id.id).Single();
                Assert.Equal("ai_a", Agent(plain.combat).agentBehaviorTree.t.Name);
                Assert.Equal(plain.persistent.id.id, Agent(plain.combat).contextLinkPersistent.id);
                Assert.Equal("ai_b", Agent(keyed).agentBehaviorTree.t.Name);
                Assert.Equal(BTStatus.Success, Agent(keyed).agentBehaviorTree.t.Tick(Agent(keyed)));
                Assert.False(Agent(unknown).hasAgentBehaviorTree);
                Assert.False(Agent(unknown).isDestroyed);
                Assert.True(Agent(orphan).isDestroyed);

                // A scenario function swaps a unit's behaviour; a name that loads nothing keeps it.
                new PhantomBrigade.Functions.CombatUnitBehaviorChange { behaviourName = "ai_b" }.Run(plain.persistent);
                new PhantomBrigade.Functions.CombatUnitBehaviorChange { behaviourName = "ai_none" }.Run(plain.persistent);
                Assert.Equal("ai_b", Agent(plain.combat).agentBehaviorTree.t.Name);

                // Flagging the unit again binds no second agent; releasing it drops its agent.
                plain.combat.isAIControllable = false;
                plain.combat.isAIControllable = true;
                systems.Execute();
                Assert.False(Agent(plain.combat).isDestroyed);
                plain.combat.isAIControllable = false;
                systems.Execute();
                Assert.True(Agent(plain.combat).isDestroyed);

                // A unit gone from combat loses its agent at the next release of any unit.
                var keyedAgent = Agent(keyed);
                keyed.Destroy();
                unknown.isAIControllable = false;
                systems.Execute();
                Assert.True(keyedAgent.isDestroyed);
            }
            finally
            {
                Cleanup(systems, keyedUnit, unknownUnit);
            }
        }
    
        [Fact]
        public void AReplanRequestStartsPlanningAfterAMomentUnlessPlanningIsOffOrLeftToThePlayer()
        {
            var contexts = CombatUnit.Contexts;
            var replan = new CombatAIReplanSystem(contexts);
            string path = Path.Combine(Application.dataPath, "Configs", "Data", "Settings", "ai.yaml");
            try
            {
                void Request(string settings)
                {
                    EquipmentData.Write("Settings", "ai", settings + "\n");
                    DataLinker<DataContainerSettingsAI>.LoadData();
                    contexts.aI.isFullReplanningRequest = true;
                    replan.Execute();
                    Assert.False(contexts.aI.isFullReplanningRequest); // taken, so a new request triggers again
                }
                void Wait() // the delay is in real seconds
                {
                    PlayerLoopRunner.Step();
                    System.Threading.Thread.Sleep(250);
                    PlayerLoopRunner.Step();
                }

                Request("aiReplan: false");
                Request("{aiReplan: true, allowAIControlByPlayer: true}");
                Wait();
                Assert.False(contexts.aI.hasAIPlanningRequest);
                Request("aiReplan: true");
                PlayerLoopRunner.Step();
                Assert.False(contexts.aI.hasAIPlanningRequest);
                Wait();
                Assert.Equal(AIPhase.Start, contexts.aI.aIPlanningRequest.phase);
            }
            finally
            {
                File.Delete(path);
                DataLinker<DataContainerSettingsAI>.LoadData();
                Cleanup(replan);
            }
        }
    }
}
