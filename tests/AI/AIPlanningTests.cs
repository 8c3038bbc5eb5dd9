using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhantomBrigade;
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
        internal static void Floor(int x, int z)
        {
            EquipmentData.Write("Settings", "area", "horizontalCost: 10\ndiagonalCost: 14\njumpUpCost: 30\njumpDownCost: 20\n");
            DataLinker<DataContainerSettingsArea>.LoadData();
            AreaTests.Load(new Vector3Int(x, 2, z), from i in Enumerable.Range(0, x) from k in Enumerable.Range(0, z) select new Vector3Int(i, 0, k));
            var contexts = new Contexts();
            var pathfinding = new PhantomBrigade.Combat.Systems.CombatPathfindingSystem(contexts);
            pathfinding.Initialize();
            contexts.combat.isPathRescanRequest = true;
            pathfinding.Execute();
            Object.DestroyImmediate(contexts.combat.pathfindingLink.pathfinder.gameObject);
        }

        /// <summary>An AI unit of the Invaders at a place, running the behaviour; Dispose clears the combat side.</summary>
        internal static CombatUnit AIUnit(string behavior, Vector3 position)
        {
            var unit = new CombatUnit("ai_mech", new Dictionary<string, float>(), ("ai_body", 100f, 0f, 1));
            unit.persistent.AddFaction("Invaders");
            unit.persistent.dataLinkUnitBlueprint.data.aiBehavior = behavior;
            unit.combat.ReplacePosition(position);
            unit.combat.AddMovementSpeedCurrent(6f);
            unit.combat.isUnitUncrewed = true;
            unit.combat.isAIControllable = true;
            return unit;
        }

        /// <summary>A piloted player unit as the AI's targeting sees it: functional, of the Phantoms, in combat.</summary>
        internal static PersistentEntity Enemy(Vector3 position)
        {
            var contexts = CombatUnit.Contexts;
            var persistent = contexts.persistent.CreateEntity();
            persistent.isFunctional = true;
            persistent.AddFaction("Phantoms");
            persistent.AddDataKeyUnitClass("mech");
            persistent.AddDataLinkUnitBlueprint(new DataContainerUnitBlueprint());
            persistent.AddEntityLinkPilot(contexts.persistent.CreateEntity().id.id);
            var combat = contexts.combat.CreateEntity();
            combat.isUnitTag = true;
            combat.AddContextLinkPersistent(persistent.id.id);
            combat.AddPosition(position);
            combat.AddMovementSpeedCurrent(6f);
            persistent.AddContextLinkCombat(combat.id.id);
            return persistent;
        }

        /// <summary>
        /// Loads the action library, leaving out the bare entries other parts' tests write there
        /// (no UI block, which every action of the game has and the availability check reads).
        /// </summary>
        internal static void Actions()
        {
            DataMultiLinker<DataContainerAction>.LoadData();
            var data = DataMultiLinker<DataContainerAction>.data;
            foreach (var key in data.Where(kv => kv.Value.dataUI == null).Select(kv => kv.Key).ToList())
                data.Remove(key);
        }

        internal static void Behavior(string name, string yaml)
        {
            string folder = Path.Combine(Application.dataPath, "Configs", "Behaviors");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".yaml"), yaml);
        }

        [Fact]
        public void AIUnitBoundToAnApproachBehaviourPlansAMoveTowardsItsEnemy()
        {
            Floor(5, 1);
            EquipmentData.Write("action", "ai_move", "dataUI: {}\ndataCore: {trackType: Primary, duration: 1}\ndataMovement: {movementSpeedScalar: 1}\n" +
                "dataAI: {possibleActionTypes: [{aiActionType: Move, weightType: DataConstant, weightConstant: 1}]}\n");
            Behavior("ai_approach", "m_treeRoot: !BTAction_MoveApproach\n  m_targetSource: !VariableSource_BlackboardTarget {}\n");
            var contexts = CombatUnit.Contexts;
            var systems = new CombatAISystems(contexts);
            using var ai = AIUnit("ai_approach", At(0, 0));
            var target = Enemy(At(4, 0));
            Actions();
            contexts.combat.ReplaceCurrentTurn(0);
            contexts.combat.ReplaceTurnLength(5);
            try
            {
                systems.Execute();
                var agent = contexts.aI.GetEntitiesWithContextLinkCombat(ai.combat.id.id).Single();
                Assert.Equal("ai_approach", agent.agentBehaviorTree.t.Name);

                contexts.aI.ReplaceAIPlanningRequest(AIPhase.Start);
                for (int i = 0; i < 10 && contexts.aI.aIPlanningRequest.phase != AIPhase.Finished; i++)
                    systems.Execute();
                Assert.Equal(AIPhase.Finished, contexts.aI.aIPlanningRequest.phase);
                Assert.Equal(target.contextLinkCombat.id, agent.agentBehaviorBlackboard.targetId);

                var move = contexts.action.GetEntitiesWithActionOwner(ai.combat.id.id).Single(a => a.dataKeyAction.s == "ai_move");
                // Node by node along the floor, at the unit's speed of 6: 12 metres in 2 seconds.
                Assert.Equal(Enumerable.Range(0, 5).Select(x => At(x, 0)), move.movementPath.points);
                Assert.Equal(2f, move.duration.f, 3);
            }
            finally
            {
                systems.DeactivateReactiveSystems();
                foreach (var e in contexts.aI.GetEntities())
                    e.Destroy();
                IDUtility.GetLinkedPilot(target).Destroy();
                target.Destroy();
            }
        }
    }
}
