// Stand-in for Unity.Transforms: the transform components of an entity, kept as plain data.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct Translation : IComponentData { public float3 Value; }
    public struct Rotation : IComponentData { public quaternion Value; }
    public struct Scale : IComponentData { public float Value; }
    public struct NonUniformScale : IComponentData { public float3 Value; }
    public struct Parent : IComponentData { public Entity Value; }
    public struct LocalToParent : IComponentData { }
    public struct Static : IComponentData { }
}
