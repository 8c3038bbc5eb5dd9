using System.Collections.Generic;
using System.Linq;
using PhantomBrigade.AI;
using PhantomBrigade.AI.Components;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    [Collection("AI")]
    public class AINavigationTests
    {
        static Vector3 At(int x, int y, int z) => new Vector3(x, y, z) * 3f;

        static uint Cost(AINavCostTable table, Vector3 position) =>
            table.GetCostForIndex(AINavigationService.ins.GetNodeIndexClosestTo(position).GetNodeIndex());

        [Fact]
        public void CostTableFromTheAreaSumsLinkCostsFromItsOriginAndRestrictedUnitsMakeNoJumps()
        {
            // A 3 x 2 floor with a block at (2,1,0), whose top is reached by a jump from (1,1,0).
            AIPlanningTests.Floor(3, 2, new Vector3Int(2, 1, 0));
            var service = AINavigationService.ins;
            service.InvalidateTerrain();
            var origin = At(0, 1, 0);

            Assert.Equal(AINavigationService.RequestStatus.Busy, service.RequestCostGraph(origin, false));
            service.ProcessRequests();
            Assert.Equal(AINavigationService.RequestStatus.Success, service.RequestCostGraph(origin, false));
            var table = service.GetCostGraph(origin, false);
            Assert.Equal(0u, Cost(table, origin));
            Assert.Equal(14u, Cost(table, At(1, 1, 1)));
            Assert.Equal(24u, Cost(table, At(2, 1, 1)));
            Assert.Equal(40u, Cost(table, At(2, 2, 0)));

            Assert.Equal(AINavigationService.RequestStatus.Success, service.RequestCostGraph(origin, true, true));
            var restricted = service.GetCostGraph(origin, true);
            Assert.Equal(24u, Cost(restricted, At(2, 1, 1)));
            Assert.Equal(uint.MaxValue, Cost(restricted, At(2, 2, 0)));

            // The moves from a place list where each link leads and what is left from there.
            var moves = new List<AIMoveOption>();
            Assert.True(service.GetPossibleMovesFrom(origin, false, At(1, 1, 0), moves));
            var jump = moves.Single(m => m.m_linkType == Area.AreaNavLinkType.JumpUp);
            Assert.Equal((10u, 40u, 30u), (jump.m_fromCost, jump.m_costBase, jump.m_costOfMove));
            Assert.Equal(At(2, 2, 0), jump.m_toNode.GetPosition());
        }

        [Fact]
        public void PathsAroundBlockersSkipOtherUnitsSpotsAndRetreatsEndFarthestFromTheOrigin()
        {
            // A 4 x 2 floor; the table leads to (3,1,0), 30 from the start at (0,1,0).
            AIPlanningTests.Floor(4, 2);
            var service = AINavigationService.ins;
            service.InvalidateTerrain();
            var origin = At(3, 1, 0);
            service.RequestCostGraph(origin, false, true);
            var table = service.GetCostGraph(origin, false);
            var start = At(0, 1, 0);
            int startIndex = service.GetNodeIndexClosestTo(start).GetNodeIndex();
            var path = new List<AIMoveOption>();
            Vector3 FirstStep() => path.Last().m_toNode.GetPosition();

            // Unblocked, the first place nearer the origin is straight ahead.
            table.GetPathAroundBlockers(start, startIndex, null, -1, 0f, path, 100, 30);
            Assert.Equal(At(1, 1, 0), FirstStep());
            Assert.Equal(start, path.Last().m_from);

            // A unit standing there (not the one asking) turns the path aside.
            var blockers = new List<MovementBlocker> { new MovementBlocker { m_linkedAIEntityID = 7, m_pos = At(1, 1, 0), m_radius = 1f } };
            table.GetPathAroundBlockers(start, startIndex, blockers, -1, 0f, path, 100, 30);
            Assert.Equal(At(1, 1, 1), FirstStep());
            table.GetPathAroundBlockers(start, startIndex, blockers, 7, 0f, path, 100, 30);
            Assert.Equal(At(1, 1, 0), FirstStep());

            // A retreat within one step's cost from (1,1,0) ends at the place costliest to reach from the origin.
            table.GetRetreatPath(At(1, 1, 0), service.GetNodeIndexClosestTo(At(1, 1, 0)).GetNodeIndex(), path, 10);
            Assert.Equal(At(0, 1, 0), path.Single().m_toNode.GetPosition());

            // A retreating dash from (2,1,0) climbs the costs step by step to the far corner.
            Assert.True(table.GetFastForwardPos(At(2, 1, 0), service.GetNodeIndexClosestTo(At(2, 1, 0)).GetNodeIndex(), 0f, 100f, true, out var dashEnd));
            Assert.Equal(At(0, 1, 1), dashEnd);
        }

        [Fact]
        public void CostTableAskedToFinishAtOnceIsCompleteOnALargeArea()
        {
            // 150 x 150 places take more than one batch of 10000 queue steps.
            AIPlanningTests.Floor(150, 150);
            var service = AINavigationService.ins;
            service.InvalidateTerrain();
            var origin = At(0, 1, 0);

            Assert.Equal(AINavigationService.RequestStatus.Success, service.RequestCostGraph(origin, false, true));
            Assert.Equal(149u * 14u, Cost(service.GetCostGraph(origin, false), At(149, 1, 149)));
        }
    }
}
