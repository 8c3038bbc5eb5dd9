/*
 * Defines unmanaged ECS components that tag block, simulated chunk and prop entities with integer
 * identifiers. PropRoot and PropChild share the id and pivotIndex fields, and PropChild adds a
 * subObjectIndex.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using PhantomBrigade.Data;

namespace Area.ECS
{
    public struct BlockID : IComponentData { public int id; }

    public struct BlockSimulated : IComponentData { public int indexOfHelper; }

    public struct BlockDamageEdge : IComponentData { public int indexOfPoint; }

    public struct SimulatedChunkRoot : IComponentData { public int id; }

    public struct PropRoot : IComponentData
    {
        public int id;
        public int pivotIndex;
    }

    public struct PropChild : IComponentData
    {
        public int id;
        public int pivotIndex;
        public int subObjectIndex;
    }
}
