using Unity.Entities;

namespace Area
{
    /// <summary>
    /// Marks an entity drawn as a sub-object of a prop.
    /// </summary>
    public struct PropTag : IComponentData { }
}
