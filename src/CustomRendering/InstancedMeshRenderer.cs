using Unity.Entities;
using UnityEngine;

namespace CustomRendering
{
    /// <summary>
    /// Draws many copies of one model with one call, laid out by an IIndirectLayout. Drawing belongs
    /// to the renderer, which this build does not have; the model it draws is kept.
    /// </summary>
    public struct InstancedMeshRenderer : ISharedComponentData
    {
        public Mesh mesh;
        public Material material;
    }
}
