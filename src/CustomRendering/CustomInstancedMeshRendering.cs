/*
 * Declares ECS data for custom instanced mesh rendering. RendererGroup is shared component data,
 * so entities with different id values are stored in separate chunks. Each entity also carries a
 * property version, a culling index and shader property vectors packed as half-precision or
 * fixed-point values. IResizeable lets a buffer request growth by a shortfall and later check
 * whether to resize. IIndirectLayout is set up against an InstancedMeshRenderer and then disposed.
 */
using PhantomBrigade.Overworld.Components;
using System;
using Unity.Entities;
using UnityEngine;

using UnityEngine.Rendering;
using UnityEngine.LowLevel;

using PhantomBrigade.Data;

namespace CustomRendering
{
    [Serializable]
    public struct RendererGroup : ISharedComponentData
    {
        public int id;
    }

    public struct PropertyVersion : IComponentData
    {
        public int version;
    }

    public struct CullingIndex : IComponentData
    {
        public int index;
    }

    public struct HSBOffsetProperty : IComponentData
    {
        public HalfVector8 property;
    }

    public struct DamageProperty : IComponentData
    {
        public HalfVector8 property;
    }

    public struct IntegrityProperty : IComponentData
    {
        public FixedVector8 property;
    }

    public struct PackedPropShaderProperty : IComponentData
    {
        public HalfVector4 property;
    }

    public struct ScaleShaderProperty : IComponentData
    {
        public HalfVector4 property;
    }

    public interface IResizeable
    {
        void RequestResize(int shortFall);
        bool CheckForResize();
    }

    public interface IIndirectLayout
    {
        void Setup(InstancedMeshRenderer renderer);
        void Dispose();
    }
}
