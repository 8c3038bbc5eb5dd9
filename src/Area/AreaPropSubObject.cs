/*
 * Holds one sub-object of an area prop: its name, context index, model ID, local position,
 * rotation and scale, and a custom transform index.
 */
using Unity.Mathematics;

using UnityEngine;

namespace Area
{
    public struct AreaPropSubObject
    {
        public string name;
        public int contextIndex;
        public long modelID;

        public float3 position;
        public quaternion rotation;
        public float3 scale;

        public int customTransformIndex;
    }
}
