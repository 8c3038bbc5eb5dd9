using Unity.Entities;

namespace Area
{
    /// <summary>
    /// Links a point of a structure that broke loose and is simulated as debris to the entity that
    /// moves its pieces.
    /// </summary>
    public class AreaSimulatedHelper
    {
        public Entity entityRoot;
    }
}
